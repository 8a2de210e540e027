using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;
using IxmeFen.SelviNor.@event;

namespace IxmeFen.SelviNor.connection.fake {
	/// <summary>
	/// A dive computer emulated inside the program, for testing without a physical device. It holds
	/// a log and answers the second protocol version's log download and firmware upload as a device
	/// does: later, on a thread of its own, never inside Send.
	/// </summary>
	public class FakeConnection : DeviceConnection {
		/// <summary>
		/// Firmware upload handshake as the device sees it: command, size, data blocks.
		/// </summary>
		enum DeviceState { WaitingCommand, ReceivingSize, ReceivingFirmware }

		/// <summary>
		/// Device state
		/// </summary>
		DeviceState _deviceState;

		/// <summary>
		/// Log file size
		/// </summary>
		const int LOG_FILE_SIZE = 131200;

		/// <summary>
		/// Bytes a device answer chunk holds at most
		/// </summary>
		const int CHUNK_SIZE = 2048;

		/// <summary>
		/// Bytes of the firmware size: 4 of size and 4 zero
		/// </summary>
		const int FIRMWARE_SIZE_LENGTH = 8;

		/// <summary>
		/// Result_OK
		/// </summary>
		const string RESULT_OK = "OK";

		/// <summary>
		/// Result of a firmware upload of another size than announced
		/// </summary>
		const string RESULT_FAILED = "NO";

		/// <summary>
		/// Download log message
		/// </summary>
		const string DOWNLOAD_LOG_MSG = "DL1";

		/// <summary>
		/// Upload firmware message
		/// </summary>
		const string UPLOAD_FIRMWARE_MSG = "DF1";

		/// <summary>
		/// Answers waiting to reach the PC, in order
		/// </summary>
		BlockingCollection<byte[]> _answers = new BlockingCollection<byte[]>();

		/// <summary>
		/// Firmware size bytes received
		/// </summary>
		byte[] _firmwareSizeBytes = new byte[FIRMWARE_SIZE_LENGTH];

		/// <summary>
		/// Bytes received of the firmware size, then of the firmware
		/// </summary>
		int _receivedLength;

		/// <summary>
		/// Announced firmware size
		/// </summary>
		int _firmwareSize;

		/// <summary>
		/// Creates the fake connection.
		/// </summary>
		public static FakeConnection GetFakeConnection() {
			return new FakeConnection();
		}

		/// <summary>
		/// The transport that the fake dive computer speaks.
		/// </summary>
		public static IDeviceTransport getFakeTransport() {
			return new TordefenTransport2();
		}

		/// <summary>
		/// Connects on a thread of its own, so the caller reaches its message loop first.
		/// </summary>
		/// <param name="deviceid">Not used</param>
		public override void Connect(string deviceid) {
			_deviceTransportProtocol = TransportProtocol.FAKE;
			new Thread(() => {
				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECTING));
				new Thread(deliverAnswers) { IsBackground = true }.Start();
				OnDeviceConnected(EventArgs.Empty);
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Ends the link.
		/// </summary>
		public override void Disconnect() {
			_answers.CompleteAdding();
			OnDeviceDisconnected(EventArgs.Empty);
		}

		/// <summary>
		/// The fake keeps no pairing: it ends the link.
		/// </summary>
		/// <param name="deviceid">Not used</param>
		public override void UnPair(string deviceid) {
			Disconnect();
		}

		/// <summary>
		/// Hands bytes to the dive computer, which queues its answer.
		/// </summary>
		/// <param name="data">Bytes to send</param>
		public override void Send(byte[] data) {
			switch (_deviceState) {
				case DeviceState.WaitingCommand: {
						string command = Encoding.ASCII.GetString(data);
						if (command == DOWNLOAD_LOG_MSG) {
							// The log it holds: byte i is i modulo 256
							for (int pos = 0; pos < LOG_FILE_SIZE; pos += CHUNK_SIZE) {
								byte[] chunk = new byte[Math.Min(CHUNK_SIZE, LOG_FILE_SIZE - pos)];
								for (int i = 0; i < chunk.Length; i++) {
									chunk[i] = (byte)(pos + i);
								}
								answer(chunk);
							}
						}
						else if (command == UPLOAD_FIRMWARE_MSG) {
							_deviceState = DeviceState.ReceivingSize;
							_receivedLength = 0;
							answer(Encoding.ASCII.GetBytes(RESULT_OK));
						}
					}
					break;

				case DeviceState.ReceivingSize: {
						int copyLength = Math.Min(data.Length, FIRMWARE_SIZE_LENGTH - _receivedLength);
						Array.Copy(data, 0, _firmwareSizeBytes, _receivedLength, copyLength);
						_receivedLength += copyLength;
						if (_receivedLength == FIRMWARE_SIZE_LENGTH) {
							_firmwareSize = BitConverter.ToInt32(_firmwareSizeBytes, 0);
							_receivedLength = 0;
							_deviceState = DeviceState.ReceivingFirmware;
							answer(Encoding.ASCII.GetBytes(RESULT_OK));
						}
					}
					break;

				case DeviceState.ReceivingFirmware: {
						_receivedLength += data.Length;
						if (_receivedLength < _firmwareSize) {
							answer(Encoding.ASCII.GetBytes(RESULT_OK));
						}
						else {
							// Overall result, then the CRC result
							string result = _receivedLength == _firmwareSize ? RESULT_OK : RESULT_FAILED;
							Trace.TraceInformation("[FakeConnection] Firmware received: {0}/{1} B", _receivedLength, _firmwareSize);
							_deviceState = DeviceState.WaitingCommand;
							answer(Encoding.ASCII.GetBytes(result + RESULT_OK));
						}
					}
					break;
			}
		}

		/// <summary>
		/// Queues an answer for the PC
		/// </summary>
		/// <param name="data">Answer bytes</param>
		private void answer(byte[] data) {
			if (!_answers.IsAddingCompleted) {
				_answers.Add(data);
			}
		}

		/// <summary>
		/// Raises DataReceived for each answer in order, on the device's own thread
		/// </summary>
		private void deliverAnswers() {
			foreach (byte[] data in _answers.GetConsumingEnumerable()) {
				OnDataReceived(new DataReceivedEventArgs(data));
			}
		}
	}
}
