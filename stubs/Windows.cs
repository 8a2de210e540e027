// Stand-in for the Windows Runtime Bluetooth LE API (Windows.Devices.Bluetooth, Windows.Foundation),
// which no registry here serves for net48: only the members that the program calls.
namespace Windows.Foundation {
	/// <summary>
	/// An event handler with a typed sender.
	/// </summary>
	public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Devices.Bluetooth {
	/// <summary>
	/// A Bluetooth LE device.
	/// </summary>
	public class BluetoothLEDevice {
	}
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile {
	/// <summary>
	/// Outcome of a GATT call.
	/// </summary>
	public enum GattCommunicationStatus { Success, Unreachable }

	/// <summary>
	/// A GATT characteristic.
	/// </summary>
	public class GattCharacteristic {
	}

	/// <summary>
	/// A characteristic's notified value.
	/// </summary>
	public class GattValueChangedEventArgs {
	}
}
