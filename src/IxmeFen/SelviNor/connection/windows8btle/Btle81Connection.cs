using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BLEWindows10Console;
using IxmeFen.SelviNor.connection.bluetooth;
using IxmeFen.SelviNor.@event;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Security.Cryptography;

namespace IxmeFen.SelviNor.connection.windows8btle {
	/// <summary>
	/// Bluetooth LE connection on Windows 8.1: the GATT service of a paired device, found through
	/// device enumeration. It unpairs as the classic connection does.
	/// </summary>
	public class Btle81Connection : BluetoothConnection {
		/// <summary>
		/// The DiveCAN characteristic
		/// </summary>
		GattCharacteristic _characteristic;

		/// <summary>
		/// Connects on a thread of its own.
		/// </summary>
		/// <param name="deviceid">Part of the device id, such as its address; empty for the only one</param>
		public override void Connect(string deviceid) {
			OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECTING));
			new Thread(() => connect(deviceid)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Writes to the DiveCAN characteristic.
		/// </summary>
		/// <param name="data">Bytes to send</param>
		public override void Send(byte[] data) {
			_characteristic.WriteValueAsync(CryptographicBuffer.CreateFromByteArray(data));
		}

		#region Private functions

		/// <summary>
		/// Finds the paired device that offers the DiveCAN service and turns on its notifications.
		/// </summary>
		/// <param name="deviceid">Part of the device id</param>
		private async void connect(string deviceid) {
			DeviceInformation device;
			try {
				device = (await DeviceInformation.FindAllAsync(GattDeviceService.GetDeviceSelectorFromUuid(Windows10BLE.DIVECAN_SERVICE)))
					.FirstOrDefault(information => information.Id.IndexOf(deviceid, StringComparison.OrdinalIgnoreCase) >= 0);
				if (device != null) {
					GattDeviceService service = await GattDeviceService.FromIdAsync(device.Id);
					_characteristic = service.GetCharacteristics(Windows10BLE.DIVECAN_CHARACTERISTIC)[0];
					_characteristic.ValueChanged += characteristic_ValueChanged;
					GattCommunicationStatus status = await _characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
					if (status != GattCommunicationStatus.Success) {
						throw new InvalidOperationException("Notify: " + status);
					}
				}
			}
			catch (Exception ex) {
				Trace.TraceInformation("[Btle81Connection] Connect error: {0}", ex.Message);
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.CONNECT_ERROR));
				Disconnect();
				return;
			}
			if (device == null) {
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SCAN_FOUND_NO_DEVICES_ERROR));
				Disconnect();
				return;
			}
			connected(device.Name, TransportProtocol.DIVECAN);
		}

		/// <summary>
		/// A notified value is data received.
		/// </summary>
		private void characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) {
			byte[] data;
			CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out data);
			OnDataReceived(new DataReceivedEventArgs(data));
		}

		#endregion
	}
}
