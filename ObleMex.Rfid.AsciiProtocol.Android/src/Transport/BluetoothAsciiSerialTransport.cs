/*
 * Wraps a connected RFCOMM BluetoothSocket as a line-oriented connection. ConnectAsync opens the
 * socket and builds the transport, and the constructor starts two long-running loops. ReceiveLoop
 * reads UTF-8 lines into a queue and raises Received for each one. SendLoop writes queued lines as
 * ASCII when WriteLine signals it. While idle, SendLoop sends an empty terminated line every 4.5 s
 * if a line arrived during that wait, and errors in either loop before disposal raise
 * ConnectionLost.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Collections.Concurrent;
using Android.Bluetooth;
using System.IO;
using Java.Util;
using ObleMex.Rfid.AsciiProtocol.Transports;

namespace ObleMex.Rfid.AsciiProtocol.Transport {
	/// <summary>
	/// https://developer.xamarin.com/samples/android/RFCommDemo/RFCommDemoXF/
	/// </summary>
	public class BluetoothAsciiSerialTransport : IAsciiConnection, IAsciiSerialTransport {
		private bool disposed;

		private BluetoothSocket connection;
		private StreamWriter dataWriter;
		/// <summary>
		/// Filled by ReceiveLoop and drained by ReadLine, one whole line per entry with the
		/// terminator removed.
		/// </summary>
		private ConcurrentQueue<string> receivedLines;
		private ManualResetEvent disposedSignal;
		/// <summary>
		/// Auto-reset, so each Set wakes SendLoop once. Lines queued before it wakes are sent
		/// together in one batch.
		/// </summary>
		private AutoResetEvent sendSignal;
		private ConcurrentQueue<string> sendQueue;


		// while idle, we kick the RFID module every four and a half second if it responded recently - this prevents sniffmode engaging
		// minimum value is 4096 mS - maxvalue is approximately 5000mS
		private static int sniffModeKickIntervalMs = 4500;
		/// <summary>
		/// Restarted on every received line. SendLoop uses its elapsed time to decide whether the
		/// reader responded recently enough to send a keep-alive line.
		/// </summary>
		private Stopwatch lastResponseMonitor;


		static UUID secureConnectionUUID = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
		static UUID insecureConnectionUUID = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");


		/// <summary>
		/// The socket is assumed to be connected already. Writes use ASCII, while ReceiveLoop
		/// decodes incoming text as UTF-8.
		/// </summary>
		public BluetoothAsciiSerialTransport(BluetoothSocket connection) {

			sendQueue = new ConcurrentQueue<string>();

			receivedLines = new ConcurrentQueue<string>();
			this.connection = connection;
			dataWriter = new StreamWriter(this.connection.OutputStream, Encoding.ASCII);
			disposedSignal = new ManualResetEvent(false);
			sendSignal = new AutoResetEvent(false);
			lastResponseMonitor = new Stopwatch();
			lastResponseMonitor.Start();


			// Start tasks.
			// Watch for cancellation requests in inner loop.
			Task.Factory.StartNew(async () => {
				// Both loops start only after every field is set; each catches its own exceptions
				// and reports them through ConnectionLost.
				await ReceiveLoop();
			},TaskCreationOptions.LongRunning);

			Task.Factory.StartNew(async () => {
				await SendLoop();
			}, TaskCreationOptions.LongRunning);
		}

		public event EventHandler<ConnectionLostEventArgs> ConnectionLost;
		public event EventHandler Received;

		/// <summary>
		/// Opens an RFComm connection to the specified bluetooth UFH RFID module
		/// Do not forget to execute Sniff mode and power set commands*
		/// Do not forget to listen to the ConnectionLost Event, even if connection was successfull
		/// </summary>
		public static async Task<BluetoothAsciiSerialTransport> ConnectAsync(BluetoothDevice device) {
			// Uses the insecure RFCOMM socket. On failure it disposes the half-made socket and
			// rethrows the original exception, so callers see why the connect failed.
			BluetoothSocket socket = null;
			try {
				
				socket = device.CreateInsecureRfcommSocketToServiceRecord(insecureConnectionUUID);
				await socket.ConnectAsync();

				return new BluetoothAsciiSerialTransport(socket);
			}
			catch(Exception) {
				if(socket != null) {
					socket.Dispose();
				}
				throw;
			}
		}



		[Obsolete("Use IsLineAvailable instead")]
		public bool IsDataAvailable { get { return IsLineAvailable; } }


		public bool IsLineAvailable { get { return receivedLines.Count > 0; } }

		public bool IsConnected { get { return !disposed; } }

		public void WriteLine(string value) {
			// The line is terminated before the disposal check, then queued, and then SendLoop is
			// woken.
			value = Platforms.Transport.TerminateLine(value);
			CheckDisposed();
			sendQueue.Enqueue(value);
			sendSignal.Set();
		}

		/// <summary>
		/// Throws InvalidOperationException when no line is queued, so check IsLineAvailable or
		/// wait for Received first.
		/// </summary>
		public string ReadLine() {
			string line;
			if(receivedLines.TryDequeue(out line)) {
				return line;
			}
			else {
				throw new InvalidOperationException("no lines to read");
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#region event raising
		protected virtual void OnConnectionLost(ConnectionException ce) {
			if(!disposed && ConnectionLost != null) {
				ConnectionLost(this, new ConnectionLostEventArgs(ce));
			}
		}
		#endregion


		#region De-constructor and dispose methods
		/// <summary>
		/// Disposal pattern for classes that do not have a finalizer
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Marked disposed first, so a loop failing on the closing socket reports nothing, then
			// signalled so the idle wait in ReceiveLoop ends. The socket is disposed even if Close
			// throws.
			if(!disposed) {
				disposed = true;
				if(disposing) {
					// Release managed resources
					disposedSignal.Set();
					dataWriter.Dispose();
					disposedSignal.Dispose();

					// Release unmanaged resources.
					try {
						// Close connection
						connection.Close();
					}
					finally {
						connection.Dispose();
					}
				}
			}
		}
		#endregion


		#region Event Raising Methods
		protected virtual void OnReceived() {
			if(Received != null) {
				Received(this, EventArgs.Empty);
			}
		}
		#endregion


		private void CheckDisposed() {
			if(disposed) {
				throw new ObjectDisposedException(GetType().Name);
			}
		}


		private async Task ReceiveLoop() {
			try {
				var dataReader = new StreamReader(connection.InputStream, Encoding.UTF8);
				while(!disposed) {
					// ReadLineAsync returns null at end of stream; the loop then waits 100 ms and
					// tries again.
					string line = await dataReader.ReadLineAsync();
					if(line != null) {
						receivedLines.Enqueue(line);
						OnReceived();
						lastResponseMonitor.Restart();
					}
					else {
						disposedSignal.WaitOne(100);                    // Wait a bit
					}
				}
			}
			catch(Exception e) {
				if(!disposed) {     // ignore exceptions if we are in shutdown.
					OnConnectionLost(new ConnectionException("Receive error", e));
				}
			}
		}

		private async Task SendLoop() {
			try {
				// Send queued lines, or a line terminator occasionally if nothing was sent
				while(!disposed) {
					// True when WriteLine signalled; false once 4500 ms pass with no signal.
					if(sendSignal.WaitOne(sniffModeKickIntervalMs)) {
						string line;
						while(sendQueue.TryDequeue(out line)) {
							await dataWriter.WriteAsync(line);
						}

						// One flush per batch, so several queued lines go out together.
						await dataWriter.FlushAsync();
					}
					else if(lastResponseMonitor.ElapsedMilliseconds < sniffModeKickIntervalMs) {
						await dataWriter.WriteAsync(Platforms.Transport.TerminateLine(string.Empty));
						await dataWriter.FlushAsync();
					}
				}
			}
			catch(Exception e) {
				if(!disposed) {     // ignore exceptions if we are in shutdown.  
					OnConnectionLost(new ConnectionException("Send error", e));
				}
			}
		}
	}
}
