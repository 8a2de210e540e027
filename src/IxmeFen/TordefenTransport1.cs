using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using IxmeFen.SelviNor;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.@event;

namespace IxmeFen {
	/// <summary>
	/// Transport for the first protocol version: it can only download the log, so any command other
	/// than receivelog is ignored.
	/// </summary>
	public class TordefenTransport1 : IDeviceTransport, ILinkStatusDispatcher {
		/// <summary>
		/// With a single member the state is always ReceivingLog, so received data is always
		/// treated as log data.
		/// </summary>
		enum TransportState { ReceivingLog }

		/// <summary>
		/// Transport state
		/// </summary>
		TransportState _transportState;

		/// <summary>
		/// Device connection
		/// </summary>
		IDeviceConnection _deviceConnection;

		/// <summary>
		/// Command receivelog
		/// </summary>
		const string RECEIVE_LOG_CMD = "receivelog";

		/// <summary>
		/// Log file size
		/// </summary>
		const int LOG_FILE_SIZE = 131200;

		/// <summary>
		/// Transfer timeout
		/// </summary>
		const int TRANSFER_TIMEOUT = 2500;

		/// <summary>
		/// Transfer timer to detect no response
		/// </summary>
		Timer _transferTimer;

		/// <summary>
		/// Download log message
		/// </summary>
		const string DOWNLOAD_LOG_MSG = "W";

		/// <summary>
		/// Receive log file path
		/// </summary>
		string _receiveLogFilePath;

		/// <summary>
		/// Receive log data
		/// </summary>
		byte[] _receivedLogData;

		/// <summary>
		/// Log data position
		/// </summary>
		int _receivedLogDataPos;

		/// <summary>
		/// CommandComplete event
		/// </summary>
		public event EventHandler CommandComplete;

		/// <summary>
		/// ConnectionInfo event
		/// </summary>
		public event EventHandler<LinkStatusInfoEventArgs> LinkStatusInfo;

		/// <summary>
		/// ConnectionError event
		/// </summary>
		public event EventHandler<LinkStatusErrorEventArgs> LinkStatusError;

		/// <summary>
		/// TransferProgress event
		/// </summary>
		public event EventHandler<TransferProgressEventArgs> TransferProgress;

		public TordefenTransport1() {
			// The timer restarts on every chunk received, so 2500 ms is the longest allowed gap
			// between chunks, not the time for the whole transfer.
			_transferTimer = new Timer(TRANSFER_TIMEOUT);
			_transferTimer.Elapsed += transferTimer_Elapsed;
		}

		/// <summary>
		/// Sets the device connection.
		/// </summary>
		/// <value>The device connection.</value>
		public IDeviceConnection deviceConnection {
			set {
				// The handler is detached from the previous connection first so that one
				// connection never feeds two transports at once.
				if (_deviceConnection != null) {
					_deviceConnection.DataReceived -= deviceConnection_DataReceived;
				}
				// A null value keeps the old connection in the field but detaches it from this
				// transport.
				if (value != null) {
					_deviceConnection = value;
					_deviceConnection.DataReceived += deviceConnection_DataReceived;
				}
			}
		}

		/// <summary>
		/// Sends command
		/// </summary>
		/// <param name="commandLine">Command line</param>
		public void SendCommand(string commandLine) {
			// The command name is the first word and the rest is a file path that may contain
			// spaces, rejoined below; "receivelog a b.bin" gives the path "a b.bin".
			string[] splittedCommand = commandLine.Split(' ');

			// A command without a path has fewer than two words and is ignored without any status
			// message.
			if (splittedCommand.Length >= 2) {
				string lowercase = splittedCommand[0].ToLower();

				switch (lowercase) {
					case RECEIVE_LOG_CMD:
						string filePath = String.Join(" ", splittedCommand, 1, splittedCommand.Length - 1);

						receiveLog(filePath);
						break;

					default:
						break;
				}
			}
		}

		#region Private functions

		/// <summary>
		/// The timer runs on a thread pool thread, so this error can be raised at the same time as
		/// a data handler is running.
		/// </summary>
		private void transferTimer_Elapsed(object sender, ElapsedEventArgs e) {
			// The error is reported before disconnecting so that its status line is printed before
			// the disconnect message, which ends the application.
			OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.RECEIVE_TIMEOUT));

			_transferTimer.Stop();

			_deviceConnection.Disconnect();
		}

		/// <summary>
		/// Data received event
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">EventArgs</param>
		private void deviceConnection_DataReceived(object sender, DataReceivedEventArgs e) {
			switch (_transportState) {
				case TransportState.ReceivingLog: {
						receiveLog_DataReceived(e.Data);
					}
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Log data receive event
		/// </summary>
		/// <param name="data">Log data to receive</param>
		private void receiveLog_DataReceived(Array data) {
			// Data beyond the expected size aborts the download without saving any part of what
			// was already received.
			if (_receivedLogDataPos + data.Length > LOG_FILE_SIZE) {
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.RECEIVE_ERROR));

				_transferTimer.Stop();

				_deviceConnection.Disconnect();
				//Buffer overrun
				return;
			}

			//Copy data to packet
			Array.Copy(data, 0, _receivedLogData, _receivedLogDataPos, data.Length);
			_receivedLogDataPos += data.Length;

			//Reset transfer timer
			_transferTimer.Stop();
			// Stop followed by Start restarts the countdown from the full timeout.
			_transferTimer.Start();

			OnTransferProgress(new TransferProgressEventArgs((int)TransferProgressEventArgs.TransferDirections.DeviceToPC, _receivedLogDataPos, LOG_FILE_SIZE));

			// The download is complete only when exactly LOG_FILE_SIZE bytes have arrived; there
			// is no end marker.
			if (_receivedLogDataPos == LOG_FILE_SIZE) {
				try {
					string directoryPath = Path.GetDirectoryName(_receiveLogFilePath);
					// GetDirectoryName returns an empty string for a bare file name, and
					// CreateDirectory would throw on that.
					if(directoryPath != "" && !Directory.Exists(directoryPath)) {
						Directory.CreateDirectory(Path.GetDirectoryName(_receiveLogFilePath));
					}
                    File.WriteAllBytes(_receiveLogFilePath, _receivedLogData);
					OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.RECEIVE_COMPLETE));
				}
				catch (Exception ex) {
					Trace.TraceInformation("[BluetoothConnection] Write log error: {0}", ex.Message);
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.RECEIVE_FILE_WRITE_ERROR));
				}

				// The timer is stopped whether the write succeeds or fails, so a late tick cannot
				// report a timeout after the result.
				_transferTimer.Stop();

				_deviceConnection.Disconnect();
			}
		}

		/// <summary>
		/// Send command to device
		/// </summary>
		/// <param name="command">Command to send</param>
		private void sendCommand(string command) {
			if (_deviceConnection != null) {
				byte[] data = Encoding.ASCII.GetBytes(command);
				_deviceConnection.Send(data);
			}
		}

		/// <summary>
		/// Receive log
		/// </summary>
		/// <param name="filePath">Log file path</param>
		private void receiveLog(string filePath) {
			if (_deviceConnection != null) {
				// The state and buffers are set before the request is sent so that the first reply
				// finds them ready.
				_transportState = TransportState.ReceivingLog;

				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.RECEIVING));

				_receiveLogFilePath = filePath;

				_receivedLogData = new byte[LOG_FILE_SIZE];
				_receivedLogDataPos = 0;

				// The timer is started before sending, so a device that never answers is still
				// caught by the timeout.
				_transferTimer.Start();

				sendCommand(DOWNLOAD_LOG_MSG);
			}
		}

		/// <summary>
		/// Dispatch CommandComplete event
		/// </summary>
		/// <param name="e">EventArgs</param>
		private void OnCommandComplete(EventArgs e) {
			if (CommandComplete != null) {
				CommandComplete(this, e);
			}
		}

		/// <summary>
		/// Dispatch ConnectionInfo event
		/// </summary>
		/// <param name="e">ConnectionStatusEventArgs</param>
		private void OnConnectionInfo(LinkStatusInfoEventArgs e) {
			if (LinkStatusInfo != null) {
				LinkStatusInfo(this, e);
			}
		}

		/// <summary>
		/// Dispatch ConnectionError event
		/// </summary>
		/// <param name="e">TransferStatusEventArgs</param>
		private void OnConnectionError(LinkStatusErrorEventArgs e) {
			if (LinkStatusError != null) {
				LinkStatusError(this, e);
			}
		}

		/// <summary>
		/// Dispatch TransferProgress event
		/// </summary>
		/// <param name="e">TransferProgressEventArgs</param>
		private void OnTransferProgress(TransferProgressEventArgs e) {
			if (TransferProgress != null) {
				TransferProgress(this, e);
			}
		}

		#endregion
	}
}
