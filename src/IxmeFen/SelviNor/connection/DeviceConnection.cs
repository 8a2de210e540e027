using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxmeFen.SelviNor.@event;

namespace IxmeFen.SelviNor.connection {
	/// <summary>
	/// What every device connection shares: its events, their dispatchers, the protocol it reports
	/// and reading a device stream on a thread of its own.
	/// </summary>
	public abstract class DeviceConnection : IDeviceConnection {
		/// <summary>
		/// Transport protocol the connected device speaks, a TransportProtocol value
		/// </summary>
		protected int _deviceTransportProtocol = TransportProtocol.NONE;

		/// <summary>
		/// 1 once DeviceDisconnected was raised
		/// </summary>
		int _disconnected;

		/// <summary>
		/// DeviceConnected event
		/// </summary>
		public event EventHandler DeviceConnected;

		/// <summary>
		/// DeviceDisconnected event
		/// </summary>
		public event EventHandler DeviceDisconnected;

		/// <summary>
		/// DataReceived event
		/// </summary>
		public event EventHandler<DataReceivedEventArgs> DataReceived;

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
		/// Transport protocol
		/// </summary>
		public int DeviceTransportProtocol {
			get { return _deviceTransportProtocol; }
		}

		public abstract void Connect(string deviceid);

		public abstract void Disconnect();

		public abstract void Send(byte[] data);

		public abstract void UnPair(string deviceid);

		/// <summary>
		/// Reads the stream on a thread of its own, raising DataReceived for each chunk, and
		/// disconnects when the stream ends
		/// </summary>
		/// <param name="stream">Device stream</param>
		protected void startReading(Stream stream) {
			new Thread(() => {
				byte[] buffer = new byte[4096];
				try {
					int length;
					while ((length = stream.Read(buffer, 0, buffer.Length)) > 0) {
						byte[] data = new byte[length];
						Array.Copy(buffer, data, length);
						OnDataReceived(new DataReceivedEventArgs(data));
					}
				}
				catch (Exception ex) {
					Trace.TraceInformation("[DeviceConnection] Read ended: {0}", ex.Message);
				}
				Disconnect();
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Reports the link up: the device's name and protocol, then DeviceConnected
		/// </summary>
		/// <param name="name">Device name</param>
		/// <param name="protocol">TransportProtocol value</param>
		protected void connected(string name, int protocol) {
			OnConnectionInfo(new LinkStatusInfoEventArgs(string.Format(LinkStatusMessage.CONNECT_DETAILS, name)));
			OnConnectionInfo(new LinkStatusInfoEventArgs(protocol == TransportProtocol.DIVECAN ? LinkStatusMessage.CONNECTED_DIVE_CAN : LinkStatusMessage.CONNECTED_TORDEFEN));
			_deviceTransportProtocol = protocol;
			OnDeviceConnected(EventArgs.Empty);
		}

		/// <summary>
		/// Dispatch DeviceConnected event
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected void OnDeviceConnected(EventArgs e) {
			if (DeviceConnected != null) {
				DeviceConnected(this, e);
			}
		}

		/// <summary>
		/// Dispatch DeviceDisconnected event, once whichever side ends the link
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected void OnDeviceDisconnected(EventArgs e) {
			if (Interlocked.Exchange(ref _disconnected, 1) == 0 && DeviceDisconnected != null) {
				DeviceDisconnected(this, e);
			}
		}

		/// <summary>
		/// Dispatch DataReceived event
		/// </summary>
		/// <param name="e">DataReceivedEventArgs</param>
		protected void OnDataReceived(DataReceivedEventArgs e) {
			if (DataReceived != null) {
				DataReceived(this, e);
			}
		}

		/// <summary>
		/// Dispatch ConnectionInfo event
		/// </summary>
		/// <param name="e">LinkStatusInfoEventArgs</param>
		protected void OnConnectionInfo(LinkStatusInfoEventArgs e) {
			if (LinkStatusInfo != null) {
				LinkStatusInfo(this, e);
			}
		}

		/// <summary>
		/// Dispatch ConnectionError event
		/// </summary>
		/// <param name="e">LinkStatusErrorEventArgs</param>
		protected void OnConnectionError(LinkStatusErrorEventArgs e) {
			if (LinkStatusError != null) {
				LinkStatusError(this, e);
			}
		}
	}
}
