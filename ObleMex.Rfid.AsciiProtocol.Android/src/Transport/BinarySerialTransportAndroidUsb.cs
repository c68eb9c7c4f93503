/*
 * Wraps an FTDI USB serial device, already opened, as a line-oriented connection to the reader.
 * The constructor configures the port and starts two long-running loops. MaintainBuffer polls the
 * device into pooled SizedBuffer blocks and moves each filled block from emptyBuffers to
 * usedBuffers. ReceiveLoop calls ReadAvailable, which copies filled blocks into the line ring
 * buffer and, when none are waiting, writes queued outgoing data to the device. Writers only queue
 * data, and readers drain the ring buffer. Device calls from both loops and from SetBaudRate lock
 * on the device object, and failures in either loop before disposal raise ConnectionLost.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using Android.Util;
using Android.Content;
using Android.App;
using Android.OS;
using Java.Util;
using ObleMex.Rfid.AsciiProtocol.Transports;
using Com.Ftdi.J2xx;
using System.Collections.Concurrent;

namespace ObleMex.Rfid.AsciiProtocol.Transport {
	public class BinarySerialTransportAndroidUsb : IAsciiConnection, IAsciiSerialTransport, IAsciiConfigurableSerialTransport {
		private bool disposed;
		private FT_Device ftdiUsbDevice = null;
		/// <summary>
		/// Ring buffer of 1024 bytes. ReadAvailable fills it, Read and ReadLine drain it, and
		/// WriteLine uses its Encoding for outgoing text.
		/// </summary>
		private Platforms.ILineRingBuffer receivedBytes;
		/// <summary>
		/// Set by Dispose so that the 100 ms idle wait in ReceiveLoop ends at once instead of
		/// timing out.
		/// </summary>
		private ManualResetEvent disposedSignal;

		// Blocks of memory used to receive data from Android until it can be processed.
		// Blocks are simple byte buffers. Once they are full they are scheduled for processing.
		private ConcurrentQueue<SizedBuffer> usedBuffers = new ConcurrentQueue<SizedBuffer>();
		/// <summary>
		/// Pool that MaintainBuffer reads into. A block stays at the head until a read returns
		/// data. ReadAvailable returns drained blocks here with length reset to 0.
		/// </summary>
		private ConcurrentQueue<SizedBuffer> emptyBuffers = new ConcurrentQueue<SizedBuffer>();
		/// <summary>
		/// Outgoing data waits here until ReadAvailable finds no filled block to process, so
		/// callers never write to the device on their own thread.
		/// </summary>
		private ConcurrentQueue<byte[]> sendQueue;
		/// <summary>
		/// Cached line states, so the setters touch the device only on a change. Both start true
		/// because the constructor raises both lines.
		/// </summary>
		private bool dtrState;
		private bool rtsState;

		/// <summary>
		/// Target pool size. When a read returns nothing and used plus empty blocks exceed 12,
		/// MaintainBuffer drops an empty block.
		/// </summary>
		private const int preferredBufferCount = 12;
		/// <summary>
		/// Size of each SizedBuffer array, and the largest byte count asked for in one device read.
		/// </summary>
		private const int maxDataByteCount = 512;			// Must be no more than 65536 for FTD2xx

		/// <summary>
		/// Highest usedBuffers count seen at the moments the empty pool ran dry.
		/// </summary>
		private int debugMaxUsedCount;


		/// <summary>
		/// Throws ArgumentNullException for a null device and ArgumentException for one that is not
		/// open. The field must be assigned before SetBaudRate, because that method uses it.
		/// </summary>
		public BinarySerialTransportAndroidUsb(FT_Device ftdiUsbDevice) {
			if (ftdiUsbDevice == null) {
				throw new ArgumentNullException("ftdiUsbDevice", "Unable to connect to USB device");
			}
			this.ftdiUsbDevice = ftdiUsbDevice;
			if (!this.ftdiUsbDevice.IsOpen) {
				throw new ArgumentException("Unable to connect to USB device", "ftdiUsbDevice");
			}

			// Sets the device latency timer to 2 ms.
			this.ftdiUsbDevice.SetLatencyTimer(2);		// Note: 16 is the default value, but 2 mS is used by RFConnectUHF
			this.ftdiUsbDevice.SetBitMode(0, 0x00);
			SetBaudRate(115200);
			this.ftdiUsbDevice.SetDataCharacteristics(8, 0, 0);		// 8 data bits, 1 stop bit, no parity
			this.ftdiUsbDevice.SetFlowControl(0x0100, 0x0b, 0x0d);	// RTS/CTS hardware flow control

			dtrState = true;
			rtsState = true;
			// Raises DTR and RTS to match the cached states set just above.
			this.ftdiUsbDevice.SetDtr();
			this.ftdiUsbDevice.SetRts();

			sendQueue = new ConcurrentQueue<byte[]>();
			// The loops below use every field, so the loops are started only after all of them are
			// set.
			receivedBytes = Platforms.LineRingBuffer.LineRingBufferResponse(1024);
			disposedSignal = new System.Threading.ManualResetEvent(false);

			debugMaxUsedCount = 0;

			// Start tasks.
			// Watch for cancellation requests in inner loop.
			Task.Factory.StartNew(async () => {
				await ReceiveLoop();
			}, TaskCreationOptions.LongRunning);

			Task.Factory.StartNew(async () => {
				await MaintainBuffer();
			}, TaskCreationOptions.LongRunning);
		}



		#region IAsciiConnection and related events, properties and methods

		public event EventHandler<ConnectionLostEventArgs> ConnectionLost;
		public event EventHandler Received;
		public TimeSpan ReadTimeout { get; set; }


		/// <summary>
		/// Carrier detect, often abbreviated as CD, is a hardware signaling line used to indicate whether or not a connection exists. 
		/// The purpose of carrier detect is to allow devices on a network to determine the presence of a carrier signal without the 
		/// need to monitor the receive line. This function can also be used to automatically answer a call under certain scenarios.
		/// </summary>
		public bool CarrierDetectState { get { return (ftdiUsbDevice.ModemStatus & (int)ModemStatusBits.FT_DCD) > 0; } }

		/// <summary>
		/// Clear-to-Send (CTS) is a signal sent from DCE to DTE in RS-232 communications. It indicates that the DCE 
		/// is ready to accept data from the DTE. It is often used as an acknowledgement to a Request to Send message, 
		/// and can be used to implement flow control by the transmitting device.
		/// </summary>
		public bool ClearToSendState { get { return (ftdiUsbDevice.ModemStatus & (int)ModemStatusBits.FT_CTS) > 0; } }

		/// <summary>
		/// Data-Terminal-Ready (DTR). This signal indicates to the modem or data set that the
		/// DTE is ready to we communications channel. When On, prepares the DCE to transmit
		/// and receive data.  When Off, disconnects the DCE from the commun channel.
		/// </summary>
		/// <see cref="https://support.microsoft.com/en-us/kb/190272"/>
		public bool IsDataTerminalReadyEnabled {
			get { return dtrState; }
			set {
				// Only a change of state reaches the device; setting the current value does
				// nothing.
				if(dtrState != value) {
					if(value) {
						ftdiUsbDevice.SetDtr();
					}
					else {
						ftdiUsbDevice.ClrDtr();
					}
					dtrState = value; 
				}
			}
		}


		/// <summary>
		/// Request to Send (RTS). This signal requests the DCE prepare to transmit data.
		/// For half-duplex channels, when On, changes a receiving DCE into a transmitting DCE. When Off,
		/// changes a transmitting DCE into a receiving DCE.
		/// RTS has two main functions: It clears the line for turn around (half-duplex).
		/// When using a cable with flow-control, it tells the remote device when to transmit.
		/// </summary>
		/// <see cref="https://support.microsoft.com/en-us/kb/190272"/>
		public bool IsRequestToSendEnabled {
			get { return rtsState; }
			set {
				// Only a change of state reaches the device; setting the current value does
				// nothing.
				if(rtsState != value) {
					if(value) {
						ftdiUsbDevice.SetRts();
					}
					else {
						ftdiUsbDevice.ClrRts();
					}
					rtsState = value;
				}
			}
		}


		/// <summary>
		/// Copies whatever the ring buffer already holds and does not wait for device data. The
		/// return value comes from Dequeue.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count) {
			return receivedBytes.Dequeue(buffer, offset, count);
		}


		/// <summary>
		/// Task.Delay(0) is already complete, so this runs as synchronously as Read.
		/// </summary>
		public async Task<int> ReadAsync(byte[] buffer, int offset, int count) {
			int read = receivedBytes.Dequeue(buffer, offset, count);
			await Task.Delay(0);
			return read;
		}


		/// <summary>
		/// A whole-array write queues the caller's own array, which is sent later, so the caller
		/// must not change it afterwards. Any slice is copied: offset 2 and count 3 copy bytes 2 to
		/// 4.
		/// </summary>
		public void Write(byte[] buffer, int offset, int count) {
			CheckDisposed();
			byte[] data;
			if (offset == 0 && buffer.Length == count) {
				data = buffer;
			}
			else {
				data = new byte[count];
				Buffer.BlockCopy(buffer, offset, data, 0, count);
			}
			sendQueue.Enqueue(data);
		}

		/// <summary>
		/// Write bytes into the stream
		/// </summary>
		/// <param name="buffer">buffer from which the bytes are used</param>
		/// <param name="offset">count of skipped bytes</param>
		/// <param name="count">the number of bytes being written</param>
		/// <returns></returns>
		public async Task WriteAsync(byte[] buffer, int offset, int count) {
			CheckDisposed();

			byte[] data;
			// The same queuing as Write: a whole array is queued by reference, and a slice is
			// copied.
			if(offset == 0 && buffer.Length == count) {
				data = buffer;
			}
			else {
				data = new byte[count];
				Buffer.BlockCopy(buffer, offset, data, 0, count);
			}
			sendQueue.Enqueue(data);

			await Task.Delay(0);
		}



		/// <summary>
		/// Reflects complete lines, not raw bytes; a partial line leaves this false.
		/// </summary>
		public bool IsDataAvailable { get { return IsLineAvailable; } }


		public bool IsLineAvailable { get { return receivedBytes.NumberOfLines > 0; } }

		public bool IsConnected { get { return !disposed; } }

		/// <summary>
		/// Goes through Write, so a disposed transport throws ObjectDisposedException here too.
		/// </summary>
		public void WriteLine(string value) {
			value = Platforms.Transport.TerminateLine(value);
			byte[] data = receivedBytes.Encoding.GetBytes(value);
			Write(data, 0, data.Length);
		}

		public string ReadLine() {
			return receivedBytes.ReadLine();
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion


		#region event raising
		protected virtual void OnConnectionLost(ConnectionException ce) {
			// Reports are dropped once the transport is disposed.
			if(!disposed && ConnectionLost != null) {
				ConnectionLost(this, new ConnectionLostEventArgs(ce));
			}
		}
		#endregion


		#region De-constructor and dispose methods
		/// <summary>
		/// Disposal pattern for classes that do not have a finaliser
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Marked disposed first, so a loop failing on the closed device reports nothing, then
			// signals ReceiveLoop before closing the device under the loops' lock. The field is
			// nulled even if Close throws.
			if(!disposed) {
				disposed = true;
				if(disposing) {
					// Release managed resources
					try {
						disposedSignal.Set();
						// Release unmanaged resources.
						if(ftdiUsbDevice != null && ftdiUsbDevice.IsOpen) {
							// Close connection
							lock(ftdiUsbDevice) {
								ftdiUsbDevice.Close();
							}
						}
					}
					finally {
						ftdiUsbDevice = null;
					}
					disposedSignal.Dispose();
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
				while(!disposed) {
					// Reset on every pass, so Received fires only for lines added during this
					// pass.
					receivedBytes.LinesAdded = false;
					int bytesReceived = await ReadAvailable();

					// raise die received event if necessary
					if(receivedBytes.LinesAdded) {
						OnReceived();
					}

					// An idle pass waits 100 ms, and Dispose ends the wait early through
					// disposedSignal.
					if(bytesReceived == 0) {
						// If no work was done wait for a while before we try again.
						disposedSignal.WaitOne(100);
					}
				}
			}
			catch(Exception e) {
				// This HResult marks aborted I/O. It is reported without the local disposed check,
				// but OnConnectionLost still drops the report after disposal.
				if(e.HResult == unchecked((int)0x800703E3)) {
					// unchecked((int)0x800703E3) = The I/O operation has been aborted because of either a thread exit or an application request.
					// Got this when we shutdown the RFID connection with out first terminating its use.
					OnConnectionLost(new ConnectionException("Error receiving", e));
					return;
				}

				if(!disposed) { // ignore exceptions if we are already shutting down               
					OnConnectionLost(new ConnectionException("Error receiving", e));
				}
			}
		}
		/// <summary>
		/// Moves filled receive buffers into the line buffer, sending queued data while none are waiting
		/// </summary>
		private async Task<int> ReadAvailable() {
			// Each pass either drains one filled block or, if none waits, flushes sendQueue and
			// waits 100 ms. It repeats while filled blocks remain and returns the bytes added.
			// With the 1024-byte ring empty and nothing read meanwhile, a first 512-byte block
			// brings Used to 512, under 716.8; a second brings it to 1024 and stops the pass.
			int bytesAdded = 0;

			do {
				// Check for filled receive buffers available for consumption.
				SizedBuffer buffer;
				if(usedBuffers.TryDequeue(out buffer)) {

					receivedBytes.EnsureSpace(buffer.length);
					bytesAdded += receivedBytes.Enqueue(buffer.data, 0, buffer.length);

					buffer.length = 0;
					// Length goes back to 0 before the block returns to the pool, because
					// MaintainBuffer treats length as its read result.
					emptyBuffers.Enqueue(buffer);

					// Stop once the line buffer is 70% full so the consumer can catch up
					if(receivedBytes.Size * 0.7 < receivedBytes.Used) {
						break;
					}
				}
				else {
					// Check for send requests
					while(sendQueue.Count > 0) {
						byte[] sendBuffer;
						if(sendQueue.TryDequeue(out sendBuffer)) {
							// Same lock as the reads in MaintainBuffer and as SetBaudRate, so
							// device calls never overlap.
							lock(ftdiUsbDevice) {
								ftdiUsbDevice.Write(sendBuffer);
							}
						}
					}
					// Outgoing data is sent only while no filled block waits, so heavy incoming
					// traffic delays writes.
					await Task.Delay(100);
				}
			} while(usedBuffers.Count > 0);

			return bytesAdded;
		}

		/// <summary>
		/// Seeds 12 empty blocks, then loops until disposed. The pool grows by one block whenever
		/// it runs dry.
		/// </summary>
		private async Task MaintainBuffer() {
			try {
				// create some empty buffers for Android driver to use when more data is available
				for(int i = 0; i < preferredBufferCount; i++) {
					emptyBuffers.Enqueue(new SizedBuffer());
				}

				var timer = new Stopwatch();
				while(!disposed) {
					SizedBuffer buffer;
					if(emptyBuffers.TryPeek(out buffer)) {
						// Does not block, but if no bytes available won't have done anything
						lock(ftdiUsbDevice) {
							// A QueueStatus of 2000 reads 512 bytes, leaving the rest for later
							// passes; a QueueStatus of 0 reads nothing and leaves length at 0.
							int bytes = Math.Min(ftdiUsbDevice.QueueStatus, maxDataByteCount);
							timer.Restart();
							buffer.length = ftdiUsbDevice.Read(buffer.data, bytes);
						}

						if(buffer.length > 0) {
							// only move it off the buffer queue if some data was available
							emptyBuffers.TryDequeue(out buffer);
							usedBuffers.Enqueue(buffer);
						}
						else {
							// keep the buffer unless there are more buffers than preferred
							if(usedBuffers.Count + emptyBuffers.Count > preferredBufferCount) {
								emptyBuffers.TryDequeue(out buffer);        // remove it so its not used again till its time.
							}

							// wait a bit before trying again
							await Task.Delay(63);
						}
					}
					else {
						// The pool ran dry, so one block is added; the next pass reads into it.
						emptyBuffers.Enqueue(new SizedBuffer());            // add one to the queue
						if(usedBuffers.Count > debugMaxUsedCount) {
							debugMaxUsedCount = usedBuffers.Count;
						}
					}
				}
			}
			catch(Exception ex) {
				if(!disposed) {
					OnConnectionLost(new ConnectionException("maintain buffer died",ex));
				}
			}
		}

		/// <summary>
		/// A simple buffer that can be used a pool of reusable buffers to read asynchronous Android data asynchroneously while we process it.
		/// </summary>
		class SizedBuffer {
			/// <summary>
			/// Number of valid bytes in data; 0 means the block holds nothing.
			/// </summary>
			public int length;
			public byte[] data = new byte[maxDataByteCount];
		}


		#region Baud rate abstraction
		/// <summary>
		/// Stays 0 until a SetBaudRate call succeeds; the constructor asks for 115200.
		/// </summary>
		private int baudRate = 0;
		public int BaudRate { get { return baudRate; } }

		/// <summary>
		/// Returns false and keeps the old BaudRate when the device is closed or refuses the rate.
		/// </summary>
		public bool SetBaudRate(int rate) {
			bool success = false;
			FT_Device device = ftdiUsbDevice;
			if(device == null) {
				return false;
			}
			lock(device) {
				if(device.IsOpen) {
					success = device.SetBaudRate(rate);
					if(success) {
						baudRate = rate;
					}
				}
			}
			return success;
		}
		#endregion
	}
}
