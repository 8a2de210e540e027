// Stand-in for the Windows Runtime Bluetooth LE API (Windows.Devices.Bluetooth, Windows.Devices.Enumeration,
// Windows.Foundation, Windows.Security.Cryptography, Windows.Storage.Streams), which no registry here
// serves for net48: only the members that the program calls. Its operations complete on the thread
// pool; it reaches the stand-in dive computer (DiveComputer.cs), whose GATT service is there only for
// its own address.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StandIn;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Windows.Foundation {
	/// <summary>
	/// An event handler with a typed sender.
	/// </summary>
	public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Storage.Streams {
	/// <summary>
	/// Bytes handed to and from the runtime.
	/// </summary>
	public interface IBuffer {
		uint Length { get; }
	}
}

namespace Windows.Security.Cryptography {
	/// <summary>
	/// Conversion between byte arrays and buffers.
	/// </summary>
	public static class CryptographicBuffer {
		class Buffer : IBuffer {
			internal byte[] Data;

			public uint Length { get { return (uint)Data.Length; } }
		}

		public static IBuffer CreateFromByteArray(byte[] value) {
			return new Buffer { Data = (byte[])value.Clone() };
		}

		public static void CopyToByteArray(IBuffer buffer, out byte[] value) {
			value = (byte[])((Buffer)buffer).Data.Clone();
		}
	}
}

namespace Windows.Devices.Enumeration {
	/// <summary>
	/// A device's id and name.
	/// </summary>
	public class DeviceInformation {
		internal DeviceInformation() {
			Id = "BTHLEDevice#{" + DiveComputer.GATT_SERVICE + "}_" + DiveComputer.InRange.Address.ToString("x12");
			Name = DiveComputer.InRange.Name;
		}

		/// <summary>
		/// The paired devices that the selector names: the stand-in dive computer's GATT service.
		/// </summary>
		public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(string aqsFilter) {
			return Task.Run(() => (IReadOnlyList<DeviceInformation>)(DiveComputer.InRange != null && aqsFilter == GattDeviceService.GetDeviceSelectorFromUuid(DiveComputer.GATT_SERVICE)
				? new[] { new DeviceInformation() } : new DeviceInformation[0]));
		}

		public string Id { get; private set; }

		public string Name { get; private set; }
	}
}

namespace Windows.Devices.Bluetooth {
	/// <summary>
	/// A Bluetooth LE device.
	/// </summary>
	public class BluetoothLEDevice {
		public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

		/// <returns>The device, or null where none has the address</returns>
		public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress) {
			return Task.Run(() => DiveComputer.Reaches((long)bluetoothAddress) ? new BluetoothLEDevice() : null);
		}

		/// <summary>
		/// The stand-in dive computer stays in range.
		/// </summary>
		public BluetoothConnectionStatus ConnectionStatus {
			get { return BluetoothConnectionStatus.Connected; }
		}

		public DeviceInformation DeviceInformation {
			get { return new DeviceInformation(); }
		}

		/// <returns>The service, or null where the device has none with the UUID</returns>
		public GattDeviceService GetGattService(Guid serviceUuid) {
			return serviceUuid == DiveComputer.GATT_SERVICE ? new GattDeviceService() : null;
		}
	}

	public enum BluetoothConnectionStatus { Disconnected, Connected }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile {
	/// <summary>
	/// Outcome of a GATT call.
	/// </summary>
	public enum GattCommunicationStatus { Success, Unreachable }

	public enum GattClientCharacteristicConfigurationDescriptorValue { None, Notify, Indicate }

	/// <summary>
	/// A GATT service of the device.
	/// </summary>
	public class GattDeviceService {
		public static string GetDeviceSelectorFromUuid(Guid serviceUuid) {
			return "System.DeviceInterface.Bluetooth.ServiceGuid:=\"{" + serviceUuid + "}\"";
		}

		/// <returns>The service, or null where no device interface has the id</returns>
		public static Task<GattDeviceService> FromIdAsync(string deviceId) {
			return Task.Run(() => DiveComputer.InRange != null && deviceId == new DeviceInformation().Id ? new GattDeviceService() : null);
		}

		public IReadOnlyList<GattCharacteristic> GetCharacteristics(Guid characteristicUuid) {
			return characteristicUuid == DiveComputer.GATT_CHARACTERISTIC ? new[] { new GattCharacteristic() } : new GattCharacteristic[0];
		}
	}

	/// <summary>
	/// A GATT characteristic: what is written goes to the device, its answers come back as notifications.
	/// </summary>
	public class GattCharacteristic {
		bool _notify;

		public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

		public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) {
			_notify = clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify;
			return Task.FromResult(GattCommunicationStatus.Success);
		}

		/// <summary>
		/// Hands a UDS request to the device; its answer is notified later, on the thread pool.
		/// </summary>
		public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value) {
			byte[] request;
			CryptographicBuffer.CopyToByteArray(value, out request);
			return Task.Run(() => {
				var answer = new GattValueChangedEventArgs { CharacteristicValue = CryptographicBuffer.CreateFromByteArray(DiveComputer.InRange.AnswerUds(request)) };
				if (_notify && ValueChanged != null) {
					ValueChanged(this, answer);
				}
				return GattCommunicationStatus.Success;
			});
		}
	}

	/// <summary>
	/// A characteristic's notified value.
	/// </summary>
	public class GattValueChangedEventArgs {
		public IBuffer CharacteristicValue { get; internal set; }
	}
}
