/*
 * Runs two exchanges with a device over an IDeviceConnection: a fixed 131200-byte log download
 * that is saved to a file, and a firmware upload where each step waits for a reply from the
 * device. SendCommand parses one console line and starts an exchange. From then on, each
 * DataReceived chunk goes to the log handler or the firmware handler, chosen by _transportState.
 * The deviceConnection setter must be called first; without a connection the commands do nothing.
 * Every exchange ends by calling Disconnect, and progress, info and errors are raised as events.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Timers;
using IxmeFen.SelviNor;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.@event;

namespace IxmeFen {
	public class TordefenTransport2 : IDeviceTransport, ILinkStatusDispatcher {
		/// <summary>
		/// Picks which handler receives incoming data; it is set by receiveLog or sendFirmware
		/// before they send their request.
		/// </summary>
		enum TransportState { SendingFirmware, ReceivingLog }

		/// <summary>
		/// Tracks what the pending reply answers: the DF1 request, the size, a data block, or the
		/// final four-byte result after the last block.
		/// </summary>
		enum SendFirmwareState { SentCommand, SentSize, SendingData, AllDataSent }

		/// <summary>
		/// Transport state
		/// </summary>
		TransportState _transportState;

		/// <summary>
		/// Send Firmware state
		/// </summary>
		SendFirmwareState _sendFirmwareState;

		/// <summary>
		/// Device connection
		/// </summary>
		IDeviceConnection _deviceConnection;

		/// <summary>
		/// Command sendfirmware
		/// </summary>
		const string SEND_FIRMWARE_CMD = "sendfirmware";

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
		/// Firmware data buffer
		/// </summary>
		byte[] _firmwareData;

		/// <summary>
		/// Firmware data position
		/// </summary>
		int _firmwareDataPos;

		/// <summary>
		/// Send result buffer
		/// </summary>
		byte[] _sendFirmwareResult;

		/// <summary>
		/// Send result position
		/// </summary>
		int _sendFirmwareResultPos;

		/// <summary>
		/// Result_OK
		/// </summary>
		const string RESULT_OK = "OK";

		/// <summary>
		/// Download log message
		/// </summary>
		const string DOWNLOAD_LOG_MSG = "DL1";

		/// <summary>
		/// Upload firmware message
		/// </summary>
		const string UPLOAD_FIRMWARE_MSG = "DF1";

		/// <summary>
		/// Firmware block size
		/// </summary>
		const int SEND_FIRMWARE_BLOCK_SIZE = 2048;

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

		public TordefenTransport2() {
			// System.Timers.Timer repeats by default, so each path that ends an exchange stops it
			// before disconnecting.
			_transferTimer = new Timer(TRANSFER_TIMEOUT);
			_transferTimer.Elapsed += transferTimer_Elapsed;
		}

		/// <summary>
		/// Sets the device connection.
		/// </summary>
		/// <value>The device connection.</value>
		public IDeviceConnection deviceConnection {
			set {
				// Detaching the old handler first stops one connection's data from reaching this
				// object twice. A null value detaches the handler but leaves the field set.
				if (_deviceConnection != null) {
					_deviceConnection.DataReceived -= deviceConnection_DataReceived;
				}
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
			string[] splittedCommand = commandLine.Split(' ');

			// A command with no argument, such as "receivelog" alone, splits into one element and
			// is ignored.
			if (splittedCommand.Length >= 2) {
				string lowercase = splittedCommand[0].ToLower();

				switch (lowercase) {
					case RECEIVE_LOG_CMD:
						// Rejoins the remaining words so paths with spaces survive. For example,
						// "receivelog C:\My Logs\a.bin" splits into three parts and joins back to
						// "C:\My Logs\a.bin".
						string filePath = String.Join(" ", splittedCommand, 1, splittedCommand.Length - 1);

						receiveLog(filePath);
						break;

					case SEND_FIRMWARE_CMD:
						string path = String.Join(" ", splittedCommand, 1, splittedCommand.Length - 1);

						sendFirmware(path);
						break;

					default:
						break;
				}
			}
		}

		#region Private functions

		/// <summary>
		/// Fires when 2500 ms pass without a log chunk after the timer was last restarted.
		/// </summary>
		private void transferTimer_Elapsed(object sender, ElapsedEventArgs e) {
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
				case TransportState.SendingFirmware: {
						sendFirmware_DataReceived(e.Data);
					}
					break;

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
			// A chunk that would pass the buffer end aborts the whole download instead of being
			// truncated. For example, at position 131000 a 300-byte chunk gives 131300 > 131200.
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
			// Stop followed by Start restarts the interval, so the timeout measures the gap
			// between chunks, not the length of the whole transfer.
			_transferTimer.Start();

			OnTransferProgress(new TransferProgressEventArgs((int)TransferProgressEventArgs.TransferDirections.DeviceToPC, _receivedLogDataPos, LOG_FILE_SIZE));

			// The file is written only when the buffer fills exactly. A device that sends fewer
			// bytes ends through the timeout, with nothing written.
			if (_receivedLogDataPos == LOG_FILE_SIZE) {
				try {
					string directoryPath = Path.GetDirectoryName(_receiveLogFilePath);
					// GetDirectoryName returns "" for a bare file name, which means the current
					// directory, so nothing needs to be created.
					if(directoryPath != "" && !Directory.Exists(directoryPath)) {
						Directory.CreateDirectory(Path.GetDirectoryName(_receiveLogFilePath));
					}
                    File.WriteAllBytes(_receiveLogFilePath, _receivedLogData);
					OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.RECEIVE_COMPLETE));
				}
				catch (Exception ex) {
					Trace.TraceInformation("[TordefenTransport2] Write log error: {0}", ex.Message);
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.RECEIVE_FILE_WRITE_ERROR));
				}

				_transferTimer.Stop();

				_deviceConnection.Disconnect();
			}
		}

		/// <summary>
		/// Data received event during send firmware sequence
		/// </summary>
		/// <param name="data">Data received</param>
		private void sendFirmware_DataReceived(Array data) {
			Trace.TraceInformation("SendFirmwareState: {0} Received Length: {1}", _sendFirmwareState, data.Length);

			// The reply buffer's length is the expected reply size for the current state (2 or 4
			// bytes), and replies may arrive split across chunks. For example, "O" then "K" moves
			// the position to 1, then 2, and only then is the reply handled.
			int copyLength = data.Length;

			// Bytes beyond the expected reply size in one chunk are dropped rather than
			// overrunning the buffer.
			if (_sendFirmwareResultPos + data.Length > _sendFirmwareResult.Length) {
				copyLength = _sendFirmwareResult.Length - _sendFirmwareResultPos;
			}

			Array.Copy(data, 0, _sendFirmwareResult, _sendFirmwareResultPos, copyLength);
			_sendFirmwareResultPos += copyLength;

			Trace.TraceInformation("Result Length: {0} Text: {1}/{2}", _sendFirmwareResult.Length, Encoding.ASCII.GetString(_sendFirmwareResult), RESULT_OK);

			if (_sendFirmwareResultPos == _sendFirmwareResult.Length) {
				string resultString = Encoding.ASCII.GetString(_sendFirmwareResult);

				switch (_sendFirmwareState) {
					case SendFirmwareState.SentCommand: {
							if (resultString == RESULT_OK) {
								Trace.TraceInformation("[TordefenTransport2] Sending firmware size: {0} B", _firmwareData.Length);

								OnTransferProgress(new TransferProgressEventArgs((int)TransferProgressEventArgs.TransferDirections.PCToDevice, 0, 0));

								_sendFirmwareState = SendFirmwareState.SentSize;

								// The length goes out as four bytes in machine byte order from
								// BitConverter, followed by four zero bytes: eight bytes in total.
								_deviceConnection.Send(BitConverter.GetBytes(_firmwareData.Length));
								_deviceConnection.Send(new byte[4]);
							}
							else {
								OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_BEGIN_ERROR));

								_deviceConnection.Disconnect();
							}

							// Whatever the result, the next expected reply is two bytes long.
							_sendFirmwareResult = new byte[2];
						}
						break;

					case SendFirmwareState.SentSize:
					case SendFirmwareState.SendingData: {
							if (resultString == RESULT_OK) {
								int sendLength = SEND_FIRMWARE_BLOCK_SIZE;
								// The last block is cut to what remains. For 5000 bytes: 2048
								// brings the position to 2048, 2048 brings it to 4096, then
								// 4096+2048 >= 5000 gives 904. Each block waits for an "OK" first.
								// An empty file sends one zero-length block and goes straight to
								// AllDataSent.
								if (_firmwareDataPos + sendLength >= _firmwareData.Length) {
									sendLength = _firmwareData.Length - _firmwareDataPos;
								}

								byte[] data2Send = new byte[sendLength];
								Array.Copy(_firmwareData, _firmwareDataPos, data2Send, 0, sendLength);

								Trace.TraceInformation("Writing: {0}", data2Send.Length);
								_deviceConnection.Send(data2Send);

								_firmwareDataPos += sendLength;

								if (_firmwareDataPos >= _firmwareData.Length) {
									//All data sent
									_sendFirmwareState = SendFirmwareState.AllDataSent;
									// After the last block the device answers with four bytes: a
									// return code, then a CRC result, each compared to "OK".
									_sendFirmwareResult = new byte[4];
								}
								else {
									_sendFirmwareState = SendFirmwareState.SendingData;
									_sendFirmwareResult = new byte[2];
								}

								OnTransferProgress(new TransferProgressEventArgs((int)TransferProgressEventArgs.TransferDirections.PCToDevice, _firmwareDataPos, _firmwareData.Length));
							}
							else {
								// The error code shows whether the rejected reply answered the
								// size or a data block.
								if (_sendFirmwareState == SendFirmwareState.SentSize) {
									OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_SIZE_ERROR));
								}
								else {
									OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_ERROR));
								}

								_deviceConnection.Disconnect();
							}
						}
						break;

					case SendFirmwareState.AllDataSent: {
							// Both halves must be "OK" for the upload to count as complete. A bad
							// return code takes precedence over the CRC half.
							string returnCode = resultString.Substring(0, 2);
							string crcCheck = resultString.Substring(2, 2);

							if (returnCode == RESULT_OK) {
								if (crcCheck == RESULT_OK) {
									//Send complete
									OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.SEND_COMPLETE));
								}
								else {
									OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_CRC_ERROR));
								}
							}
							else {
								OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_ERROR));
							}

							_deviceConnection.Disconnect();
						}
						break;
				}

				// Reset after the state handlers have replaced the buffer, so the next reply fills
				// the newly sized buffer from its start.
				_sendFirmwareResultPos = 0;
			}
		}

		/// <summary>
		/// Send message to device
		/// </summary>
		/// <param name="message">Message to send</param>
		private void sendMessage(string message) {
			if (_deviceConnection != null) {
				// Requests such as DL1 and DF1 are plain ASCII text.
				byte[] data = Encoding.ASCII.GetBytes(message);
				_deviceConnection.Send(data);
			}
		}

		/// <summary>
		/// Receive log
		/// </summary>
		/// <param name="filePath">Log file path</param>
		private void receiveLog(string filePath) {
			if (_deviceConnection != null) {
				_transportState = TransportState.ReceivingLog;

				// Starting the timer before the request means a device that never answers still
				// ends in a timeout. sendFirmware does not start this timer.
				_transferTimer.Start();

				_receiveLogFilePath = filePath;

				// A fresh buffer per download keeps bytes from an earlier download out of the new
				// file.
				_receivedLogData = new byte[LOG_FILE_SIZE];
				_receivedLogDataPos = 0;

				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.RECEIVING));

				sendMessage(DOWNLOAD_LOG_MSG);
			}
		}

		/// <summary>
		/// Send firmware
		/// </summary>
		/// <param name="filePath">File path</param>
		private void sendFirmware(string filePath) {
			if (_deviceConnection != null) {
				// Clearing the field first lets a failed read be detected by the null check below,
				// instead of reusing firmware loaded earlier.
				_firmwareData = null;
				try {
					_firmwareData = File.ReadAllBytes(filePath);
				}
				catch (Exception ex) {
					Trace.TraceInformation("[TordefenTransport2] sendFirmware: " + ex.Message);
				}

				if (_firmwareData != null) {
					_transportState = TransportState.SendingFirmware;
					_sendFirmwareState = SendFirmwareState.SentCommand;

					_firmwareDataPos = 0;

					// The first expected reply, to DF1, is two bytes.
					_sendFirmwareResult = new byte[2];
					_sendFirmwareResultPos = 0;

					OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.SENDING));

					sendMessage(UPLOAD_FIRMWARE_MSG);
				}
				else {
					// When the file cannot be read, no request is sent and the connection is
					// closed with SEND_ERROR.
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SEND_ERROR));

					_deviceConnection.Disconnect();
				}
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
