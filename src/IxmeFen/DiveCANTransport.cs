// Placeholder until its own issue lands: it holds only what the build needs, and is not done.
using System;
using IxmeFen.SelviNor.connection;
using IxmeFen.SelviNor.@event;

namespace IxmeFen {
	public class DiveCANTransport : IDeviceTransport, ILinkStatusDispatcher {
		public event EventHandler CommandComplete;

		public event EventHandler<LinkStatusInfoEventArgs> LinkStatusInfo;

		public event EventHandler<LinkStatusErrorEventArgs> LinkStatusError;

		public event EventHandler<TransferProgressEventArgs> TransferProgress;

		public IDeviceConnection deviceConnection {
			set { throw new NotImplementedException(); }
		}

		public void SendCommand(string commandLine) {
			throw new NotImplementedException();
		}
	}
}
