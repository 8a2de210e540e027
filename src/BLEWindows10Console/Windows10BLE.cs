using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using DeviceEnumeration;
using IxmeFen.SelviNor.@event;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Security.Cryptography;

namespace BLEWindows10Console {
	/// <summary>
	/// Windows 10 BLE module: the dive computer's GATT characteristic through the Windows Runtime.
	/// </summary>
	public class Windows10BLE : IWindows10BLE {
		/// <summary>
		/// The dive computer's GATT service
		/// </summary>
		public static readonly Guid DIVECAN_SERVICE = new Guid("fe25c237-0ece-443c-b0aa-e02033e7029d");

		/// <summary>
		/// The characteristic of that service which carries DiveCAN
		/// </summary>
		public static readonly Guid DIVECAN_CHARACTERISTIC = new Guid("27b7570b-359e-45a3-91bb-cf7e70049bd2");

		public event EventHandler<OnSubscribeEventArgs> OnSubscribe;

		public event EventHandler<LinkStatusErrorEventArgs> OnError;

		public event EventHandler<string> ConnectAsClassicInstead;

		public event EventHandler OnDisconnect;

		public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

		public ObservableCollection<DeviceInformationDisplay> ResultCollection { get; set; }

		public GattCharacteristic accConfig { get; set; }

		public Windows10BLE() {
			ResultCollection = new ObservableCollection<DeviceInformationDisplay>();
		}

		/// <summary>
		/// Finds the device and its DiveCAN characteristic and turns on its notifications; where the
		/// address has no LE device with that service, asks for classic Bluetooth instead.
		/// </summary>
		/// <param name="address">Bluetooth address of the device.</param>
		public async void SetupBluetooth(ulong address) {
			GattCommunicationStatus status;
			try {
				BluetoothLEDevice bleDevice = await BluetoothLEDevice.FromBluetoothAddressAsync(address);
				GattDeviceService service = bleDevice == null ? null : bleDevice.GetGattService(DIVECAN_SERVICE);
				if (service == null) {
					ConnectAsClassicInstead?.Invoke(this, address.ToString("X12"));
					return;
				}
				bleDevice.ConnectionStatusChanged += (sender, args) => DeviceConnectionStatusChanged(sender, args);
				ResultCollection.Add(new DeviceInformationDisplay(bleDevice.DeviceInformation));
				accConfig = service.GetCharacteristics(DIVECAN_CHARACTERISTIC)[0];
				accConfig.ValueChanged += (sender, args) => ValueChanged?.Invoke(sender, args);
				status = await accConfig.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
			}
			catch (Exception ex) {
				Trace.TraceInformation("[Windows10BLE] Setup error: {0}", ex.Message);
				status = GattCommunicationStatus.Unreachable;
			}
			if (status != GattCommunicationStatus.Success) {
				OnError?.Invoke(this, new LinkStatusErrorEventArgs(LinkStatusMessage.CONNECT_ERROR));
				return;
			}
			OnSubscribe?.Invoke(this, new OnSubscribeEventArgs { address = address });
		}

		public Task DeviceConnectionStatusChanged(BluetoothLEDevice bleDevice, object bleObject) {
			if (bleDevice.ConnectionStatus == BluetoothConnectionStatus.Disconnected) {
				OnDisconnect?.Invoke(this, EventArgs.Empty);
			}
			return Task.FromResult(0);
		}

		public Task<GattCommunicationStatus> Write(byte[] data) {
			return accConfig.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(data));
		}
	}
}
