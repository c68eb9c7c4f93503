// SDK example: lists the transports, connects to the first Bluetooth reader (the simulated reader,
// `dotnet run --project stubs/Reader`) and prints the EPCs of one inventory.
using System;
using System.Linq;
using System.Threading.Tasks;
using ObleMex.Rfid;
using ObleMex.Rfid.AsciiOperations;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;
using ObleMex.Rfid.AsciiProtocol.Extensions;
using ObleMex.Rfid.AsciiProtocol.Transports;

public static class Program
{
	public static async Task Main()
	{
		var manager = new AsciiTransportsManager();
		// The manager is resumed with the app-wide context before its enumerators are read.
		manager.OnResume(Android.App.Application.Context);
		IAsciiTransport transport = null;
		foreach (var enumerator in manager.Enumerators)
		{
			foreach (var t in await enumerator.ListAsciiTransportsAsync())
			{
				Console.WriteLine($"{enumerator.Physical}: {t.DisplayName} {t.DisplayInfoLine}");
				// Every transport of every enumerator is printed, but only the first Bluetooth one
				// is kept.
				if (transport == null && enumerator.Physical == PhysicalTransport.Bluetooth) transport = t;
			}
		}
		// Without a Bluetooth reader the program stops before connecting anything.
		if (transport == null) { Console.WriteLine("No Bluetooth reader"); return; }
		await transport.ConnectAsync();
		var reader = new AsciiReader();
		reader.AddTransport(transport);
		// Refreshed before the inventory is built, because ToInventory reads reader.Configuration.
		await reader.RefreshAsync();
		var inventory = TagFilter.All().ReportDefaults().ToInventory(reader.Configuration);
		((AsciiTransponderResponder)inventory.Responder).TransponderReceived = (tag, more) => Console.WriteLine(tag.Epc);
		// Each EPC is printed by the responder callback while this call runs.
		await reader.ExecuteAsync(inventory);
		// Disconnects only after the inventory has completed.
		transport.Disconnect();
	}
}
