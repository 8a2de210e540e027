using System;

namespace IxmeFen {
	/// <summary>
	/// Data received from the device.
	/// </summary>
	public class DataReceivedEventArgs : EventArgs {
		/// <summary>
		/// Bytes received
		/// </summary>
		public byte[] Data { get; private set; }

		public DataReceivedEventArgs(byte[] data) {
			Data = data;
		}
	}
}
