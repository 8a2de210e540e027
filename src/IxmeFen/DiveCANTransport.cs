using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using IxmeFen.SelviNor;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.@event;

namespace IxmeFen {
	/// <summary>
	/// Transport for DiveCAN over Bluetooth LE: one UDS request a command line, its response in one
	/// notification. The link stays open for the next command until the device disconnects or the
	/// command lines end.
	/// </summary>
	public class DiveCANTransport : IDeviceTransport, ILinkStatusDispatcher {
		/// <summary>
		/// Device connection
		/// </summary>
		IDeviceConnection _deviceConnection;

		/// <summary>
		/// Command uds HEX: a raw UDS request
		/// </summary>
		const string UDS_CMD = "uds";

		/// <summary>
		/// Command rdbi DID: ReadDataByIdentifier
		/// </summary>
		const string RDBI_CMD = "rdbi";

		/// <summary>
		/// Command wdbi DID HEX: WriteDataByIdentifier
		/// </summary>
		const string WDBI_CMD = "wdbi";

		/// <summary>
		/// UDS service ReadDataByIdentifier
		/// </summary>
		const byte READ_DATA_BY_IDENTIFIER = 0x22;

		/// <summary>
		/// UDS service WriteDataByIdentifier
		/// </summary>
		const byte WRITE_DATA_BY_IDENTIFIER = 0x2E;

		/// <summary>
		/// A positive response's service is the request's plus this
		/// </summary>
		const byte POSITIVE_RESPONSE_OFFSET = 0x40;

		/// <summary>
		/// A negative response: this, the request's service, the response code
		/// </summary>
		const byte NEGATIVE_RESPONSE = 0x7F;

		/// <summary>
		/// Response timeout
		/// </summary>
		const int RESPONSE_TIMEOUT = 2500;

		/// <summary>
		/// Status messages of each command: sent, positive response, error, negative response
		/// </summary>
		static readonly string[] UDS_MESSAGES = { LinkStatusMessage.UDS_SENT, LinkStatusMessage.UDS_RESPONSE, LinkStatusMessage.UDS_ERROR, LinkStatusMessage.UDS_NEG_RES_ERROR };

		static readonly string[] RDBI_MESSAGES = { LinkStatusMessage.RDBI_SENT, LinkStatusMessage.RDBI_RESPONSE, LinkStatusMessage.RDBI_ERROR, LinkStatusMessage.RDBI_NEG_RES_ERROR };

		static readonly string[] WDBI_MESSAGES = { LinkStatusMessage.WDBI_SENT, LinkStatusMessage.WDBI_RESPONSE, LinkStatusMessage.WDBI_ERROR, LinkStatusMessage.WDBI_NEG_RES_ERROR };

		/// <summary>
		/// Set when a response arrives
		/// </summary>
		AutoResetEvent _responseReceived = new AutoResetEvent(false);

		/// <summary>
		/// Last response
		/// </summary>
		byte[] _response;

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

		/// <summary>
		/// Sets the device connection.
		/// </summary>
		/// <value>The device connection.</value>
		public IDeviceConnection deviceConnection {
			set {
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
		/// Sends the command line's request and reports its response; a null line (no more
		/// command lines) disconnects.
		/// </summary>
		/// <param name="commandLine">Command line</param>
		public void SendCommand(string commandLine) {
			if (commandLine == null) {
				_deviceConnection.Disconnect();
				return;
			}
			string[] words = commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			byte[] request = null;
			string[] messages = null;
			try {
				switch (words.Length > 0 ? words[0].ToLower() : string.Empty) {
					case UDS_CMD:
						if (words.Length >= 2) {
							request = parseHex(string.Join("", words, 1, words.Length - 1));
						}
						messages = UDS_MESSAGES;
						break;

					case RDBI_CMD:
						if (words.Length == 2) {
							request = identifierRequest(READ_DATA_BY_IDENTIFIER, words[1], string.Empty);
						}
						messages = RDBI_MESSAGES;
						break;

					case WDBI_CMD:
						if (words.Length >= 3) {
							request = identifierRequest(WRITE_DATA_BY_IDENTIFIER, words[1], string.Join("", words, 2, words.Length - 2));
						}
						messages = WDBI_MESSAGES;
						break;
				}
			}
			catch (FormatException) {
			}
			catch (OverflowException) {
			}

			if (request == null || request.Length == 0) {
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.COMMAND_FORMAT_ERROR));
			}
			else {
				exchange(request, messages);
			}
			OnCommandComplete(EventArgs.Empty);
		}

		#region Private functions

		/// <summary>
		/// Sends a request and reports its response, or its absence.
		/// </summary>
		/// <param name="request">UDS request</param>
		/// <param name="messages">The command's status messages</param>
		private void exchange(byte[] request, string[] messages) {
			// A data identifier request's positive response repeats the identifier, and its data
			// follows; uds shows the whole response.
			int dataOffset = messages == UDS_MESSAGES ? 0 : 3;
			_responseReceived.Reset();
			_deviceConnection.Send(request);
			OnConnectionInfo(new LinkStatusInfoEventArgs(messages[0]));

			if (!_responseReceived.WaitOne(RESPONSE_TIMEOUT)) {
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.RESPONSE_TIMEOUT_ERROR));
			}
			else if (_response.Length >= Math.Max(dataOffset, 1) && _response[0] == request[0] + POSITIVE_RESPONSE_OFFSET
				&& _response.Skip(1).Take(dataOffset - 1).SequenceEqual(request.Skip(1).Take(dataOffset - 1))) {
				OnConnectionInfo(new LinkStatusInfoEventArgs(string.Format(messages[1], string.Concat(_response.Skip(dataOffset).Select(b => b.ToString("X2"))))));
			}
			else if (_response.Length == 3 && _response[0] == NEGATIVE_RESPONSE && _response[1] == request[0]) {
				OnConnectionError(new LinkStatusErrorEventArgs(string.Format(messages[3], _response[2].ToString("X2"))));
			}
			else {
				OnConnectionError(new LinkStatusErrorEventArgs(messages[2]));
			}
		}

		/// <summary>
		/// A data identifier request: service, identifier (4 hex digits, high byte first), data
		/// </summary>
		private static byte[] identifierRequest(byte service, string identifier, string data) {
			ushort did = ushort.Parse(identifier, NumberStyles.HexNumber);
			return new[] { service, (byte)(did >> 8), (byte)did }.Concat(parseHex(data)).ToArray();
		}

		/// <summary>
		/// Bytes from hex digits, two a byte
		/// </summary>
		private static byte[] parseHex(string hex) {
			if (hex.Length % 2 != 0) {
				throw new FormatException("Odd number of hex digits");
			}
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++) {
				bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
			}
			return bytes;
		}

		/// <summary>
		/// Data received event: one response
		/// </summary>
		/// <param name="sender">Sender object</param>
		/// <param name="e">EventArgs</param>
		private void deviceConnection_DataReceived(object sender, DataReceivedEventArgs e) {
			_response = e.Data;
			_responseReceived.Set();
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

		#endregion
	}
}
