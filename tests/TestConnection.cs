using System;
using System.Threading.Tasks;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.@event;

namespace IxmeFen.Tests {
	/// <summary>
	/// A connection whose device answers what the test hands it, or what Device answers to each
	/// request, later on another thread (null: no answer).
	/// </summary>
	class TestConnection : IDeviceConnection {
		public int Disconnects;
		public Func<byte[], byte[]> Device;
		public event EventHandler DeviceConnected;
		public event EventHandler DeviceDisconnected;
		public event EventHandler<DataReceivedEventArgs> DataReceived;
		public event EventHandler<LinkStatusInfoEventArgs> LinkStatusInfo;
		public event EventHandler<LinkStatusErrorEventArgs> LinkStatusError;
		public event EventHandler<TransferProgressEventArgs> TransferProgress;
		public int DeviceTransportProtocol { get { return TransportProtocol.NONE; } }
		public void Connect(string deviceid) { }
		public void Disconnect() { Disconnects++; }
		public void UnPair(string deviceid) { }
		public void Answer(byte[] data) { DataReceived(this, new DataReceivedEventArgs(data)); }

		public void Send(byte[] data) {
			byte[] answer = Device == null ? null : Device(data);
			if (answer != null) {
				Task.Run(() => Answer(answer));
			}
		}
	}
}
