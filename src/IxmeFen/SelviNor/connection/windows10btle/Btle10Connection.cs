using System;
using System.Globalization;
using System.Threading;
using BLEWindows10Console;
using IxmeFen.SelviNor.connection.bluetooth;
using IxmeFen.SelviNor.@event;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;

namespace IxmeFen.SelviNor.connection.windows10btle {
	/// <summary>
	/// Bluetooth LE connection on Windows 10, through Windows10BLE. It unpairs as the classic
	/// connection does.
	/// </summary>
	public class Btle10Connection : BluetoothConnection {
		/// <summary>
		/// Raised with the address when the device is to be reached over classic Bluetooth instead;
		/// this connection raises nothing more after it
		/// </summary>
		public event EventHandler<string> ConnectoToClassicInstead;

		/// <summary>
		/// Windows 10 BLE module
		/// </summary>
		IWindows10BLE _windows10BLE;

		/// <summary>
		/// Connects on a thread of its own.
		/// </summary>
		/// <param name="deviceid">Bluetooth address, 12 hex digits</param>
		public override void Connect(string deviceid) {
			OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECTING));
			_windows10BLE = new Windows10BLE();
			_windows10BLE.OnSubscribe += windows10BLE_OnSubscribe;
			_windows10BLE.OnError += (sender, e) => { OnConnectionError(e); Disconnect(); };
			_windows10BLE.ConnectAsClassicInstead += (sender, classicAddress) => OnConnectoToClassicInstead(classicAddress);
			_windows10BLE.OnDisconnect += (sender, e) => Disconnect();
			_windows10BLE.ValueChanged += windows10BLE_ValueChanged;
			ulong address;
			ulong.TryParse(deviceid, NumberStyles.HexNumber, null, out address);
			new Thread(() => _windows10BLE.SetupBluetooth(address)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Writes to the DiveCAN characteristic.
		/// </summary>
		/// <param name="data">Bytes to send</param>
		public override void Send(byte[] data) {
			_windows10BLE.Write(data);
		}

		#region Private functions

		/// <summary>
		/// Notifications are on: the link is up.
		/// </summary>
		private void windows10BLE_OnSubscribe(object sender, OnSubscribeEventArgs e) {
			connected(_windows10BLE.ResultCollection[0].Name, TransportProtocol.DIVECAN);
		}

		/// <summary>
		/// A notified value is data received.
		/// </summary>
		private void windows10BLE_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args) {
			byte[] data;
			CryptographicBuffer.CopyToByteArray(args.CharacteristicValue, out data);
			OnDataReceived(new DataReceivedEventArgs(data));
		}

		/// <summary>
		/// Dispatch ConnectoToClassicInstead event
		/// </summary>
		/// <param name="address">Bluetooth address</param>
		private void OnConnectoToClassicInstead(string address) {
			if (ConnectoToClassicInstead != null) {
				ConnectoToClassicInstead(this, address);
			}
		}

		#endregion
	}
}
