using System;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;

namespace ObleMex.Rfid
{
	/// <summary>
	/// Provides interaction between an RFID reader and an operation.
	/// </summary>
	public interface IReaderReaderOperation : IReader
	{
		/// <summary>
		/// Executes the operation given the specified filter and callback.
		/// </summary>
		/// <param name="accessFilterFields">The filter to use with the operation.</param>
		/// <param name="transponderReceived">The callback when transponders are read.</param>
		/// <returns>Task for execution.</returns>
		Task ExecuteAsync(TagAccessFilterFields accessFilterFields, Action<TransponderData, bool> transponderReceived);

		/// <summary>
		/// Occurs when operation is enabled or disabled.
		/// </summary>
		Task OperationEnabledChangedAsync();
	}
}
