// Placeholder until its own issue lands: it holds only what the build needs, and is not done.
using System;

namespace IxmeFen.SelviNor.connection.windows10btle {
	public class Btle10Connection : DeviceConnection {
		/// <summary>
		/// Raised when the device is to be reached over classic Bluetooth instead
		/// </summary>
		public event EventHandler<string> ConnectoToClassicInstead;

		public override void Connect(string deviceid) {
			throw new NotImplementedException();
		}

		public override void Disconnect() {
			throw new NotImplementedException();
		}

		public override void Send(byte[] data) {
			throw new NotImplementedException();
		}

		public override void UnPair(string deviceid) {
			throw new NotImplementedException();
		}
	}
}
