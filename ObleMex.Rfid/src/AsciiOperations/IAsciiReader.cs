using System;
using System.Threading.Tasks;
using ObleMex.Rfid.AsciiProtocol;
using ObleMex.Rfid.AsciiProtocol.Commands;

namespace ObleMex.Rfid.AsciiOperations
{
	/// <summary>
	/// Reader which responds to and sends ASCII commands.
	/// </summary>
	public interface IAsciiReader : IReaderReaderOperation
	{
		/// <summary>
		/// Adds a responder to handle received data.
		/// </summary>
		/// <param name="responder">Responder instance.</param>
		void AddResponder(IAsciiCommandResponder responder);

		/// <summary>
		/// Removes a responder once data is no longer handled.
		/// </summary>
		/// <param name="responder">Responder instance.</param>
		void RemoveResponder(IAsciiCommandResponder responder);

		/// <summary>
		/// Executes a command.
		/// </summary>
		/// <param name="command">The command to execute.</param>
		/// <returns>Task to execute command.</returns>
		/// <exception cref="NullReferenceException">Thrown when <paramref name="command"/> is null. Thrown when <see cref="AsciiCommandBase.Execute"/> is null.</exception>
		/// <exception cref="ObleMex.Rfid.AsciiProtocol.CommandException">Thrown when <see cref="Rfid.AsciiProtocol.Commands.AsciiCommand"/> Error or Invalid response occurs.</exception>
		/// <exception cref="System.TimeoutException">Thrown when timeout occurs.</exception>
		/// <exception cref="System.OperationCanceledException">Thrown when a break occurs.</exception>
		/// <exception cref="System.IO.IOException">Thrown when an IO communications occurs.</exception>
		Task ExecuteAsync(AsciiCommandBase command);
	}
}
