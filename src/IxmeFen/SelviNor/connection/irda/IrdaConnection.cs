using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using IxmeFen.SelviNor.@event;

namespace IxmeFen.SelviNor.connection.irda {
	/// <summary>
	/// IrDA connection to the IrCOMM service of the dive computer in range.
	/// </summary>
	public class IrdaConnection : DeviceConnection {
		/// <summary>
		/// IrCOMM service name
		/// </summary>
		const string IRCOMM_SERVICE = "IrDA:IrCOMM";

		/// <summary>
		/// IrDA client
		/// </summary>
		IrDAClient _irdaClient;

		/// <summary>
		/// Device stream
		/// </summary>
		Stream _stream;

		/// <summary>
		/// Connects on a thread of its own to the dive computer in range.
		/// </summary>
		/// <param name="deviceid">Not used: IrDA has no addresses to give</param>
		public override void Connect(string deviceid) {
			new Thread(() => {
				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECTING));
				IrDADeviceInfo[] devices;
				try {
					_irdaClient = new IrDAClient();
					devices = _irdaClient.DiscoverDevices(1);
				}
				catch (SocketException ex) {
					Trace.TraceInformation("[IrdaConnection] {0}", ex.Message);
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.NO_IRDA_ADAPTER));
					Disconnect();
					return;
				}
				if (devices.Length == 0) {
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SCAN_FOUND_NO_DEVICES_ERROR));
					Disconnect();
					return;
				}
				try {
					_irdaClient.Connect(new IrDAEndPoint(devices[0].DeviceAddress, IRCOMM_SERVICE));
					_stream = _irdaClient.GetStream();
				}
				catch (Exception ex) {
					Trace.TraceInformation("[IrdaConnection] Connect error: {0}", ex.Message);
					OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.CONNECT_ERROR));
					Disconnect();
					return;
				}
				startReading(_stream);
				connected(devices[0].DeviceName, TransportProtocol.TORDEFEN1);
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Closes the link.
		/// </summary>
		public override void Disconnect() {
			if (_irdaClient != null) {
				_irdaClient.Close();
			}
			OnDeviceDisconnected(EventArgs.Empty);
		}

		/// <summary>
		/// Writes to the device stream.
		/// </summary>
		/// <param name="data">Bytes to send</param>
		public override void Send(byte[] data) {
			_stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// IrDA keeps no pairing: it ends the link.
		/// </summary>
		/// <param name="deviceid">Not used</param>
		public override void UnPair(string deviceid) {
			Disconnect();
		}
	}
}
