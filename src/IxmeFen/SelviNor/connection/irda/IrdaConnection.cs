// Placeholder until its own issue lands: it holds only what the build needs, and is not done.
using System;

namespace IxmeFen.SelviNor.connection.irda {
	public class IrdaConnection : DeviceConnection {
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
