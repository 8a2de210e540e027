// Stand-in for 32feet.NET (InTheHand.Net), which no registry here serves: only the members that the
// program calls.
using System;
using System.ComponentModel;

namespace InTheHand.Net {
	/// <summary>
	/// A Bluetooth device address, 48 bits.
	/// </summary>
	public class BluetoothAddress {
	}
}

namespace InTheHand.Net.Bluetooth {
	/// <summary>
	/// The devices a discovery found.
	/// </summary>
	public class DiscoverDevicesEventArgs : AsyncCompletedEventArgs {
		public DiscoverDevicesEventArgs(Exception error) : base(error, false, null) {
		}
	}
}
