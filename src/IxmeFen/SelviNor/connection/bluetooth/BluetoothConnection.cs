using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CalraTo;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using IxmeFen.SelviNor.@event;

namespace IxmeFen.SelviNor.connection.bluetooth {
	/// <summary>
	/// Classic Bluetooth connection over the serial port service, through IBluetoothService.
	/// </summary>
	public class BluetoothConnection : DeviceConnection {
		/// <summary>
		/// AppStorage key of the previous dive computer's address
		/// </summary>
		const string PREVIOUS_DEVICE_KEY = "PreviousDiveComputer";

		/// <summary>
		/// PIN of the dive computer
		/// </summary>
		const string DEVICE_PIN = "0000";

		/// <summary>
		/// Bluetooth service
		/// </summary>
		IBluetoothService _bluetoothService;

		/// <summary>
		/// Device stream
		/// </summary>
		Stream _stream;

		/// <summary>
		/// Connects on a thread of its own: to the address given, else to the previous dive
		/// computer, else to the one a scan finds.
		/// </summary>
		/// <param name="deviceid">Bluetooth address, or empty</param>
		public override void Connect(string deviceid) {
			new Thread(() => {
				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECTING));
				if (!createService()) {
					return;
				}
				if (!string.IsNullOrEmpty(deviceid)) {
					connect(deviceid);
					return;
				}
				string previous = new AppStorage()[PREVIOUS_DEVICE_KEY] as string;
				if (previous != null) {
					OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.CONNECT_PREVIOUS));
					connect(previous);
				}
				else {
					OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.SCANNING));
					_bluetoothService.DiscoverDevicesAsync(null, discoverDevicesComplete, false);
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Closes the link.
		/// </summary>
		public override void Disconnect() {
			if (_bluetoothService != null) {
				_bluetoothService.Disconnect();
			}
			OnDeviceDisconnected(EventArgs.Empty);
		}

		/// <summary>
		/// Writes to the device stream.
		/// </summary>
		/// <param name="data">Bytes to send</param>
		public override void Send(byte[] data) {
			_stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Removes the device from the Bluetooth registry, then ends.
		/// </summary>
		/// <param name="deviceid">Bluetooth address</param>
		public override void UnPair(string deviceid) {
			if (createService()) {
				try {
					Trace.TraceInformation("[BluetoothConnection] Remove device {0}: {1}", deviceid, _bluetoothService.RemoveDevice(BluetoothAddress.Parse(deviceid)));
				}
				catch (FormatException ex) {
					Trace.TraceInformation("[BluetoothConnection] Remove device {0}: {1}", deviceid, ex.Message);
				}
				Disconnect();
			}
		}

		#region Private functions

		/// <summary>
		/// Creates the Bluetooth service; with no radio it reports so and ends.
		/// </summary>
		/// <returns>true when there is a radio</returns>
		private bool createService() {
			try {
				_bluetoothService = new BluetoothServiceUtil();
				return true;
			}
			catch (PlatformNotSupportedException ex) {
				Trace.TraceInformation("[BluetoothConnection] {0}", ex.Message);
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.NO_BLUETOOTH_RADIO));
				Disconnect();
				return false;
			}
		}

		/// <summary>
		/// Scan complete: connects to the first dive computer found.
		/// </summary>
		private void discoverDevicesComplete(object sender, DiscoverDevicesEventArgs e) {
			if (e.Error != null) {
				Trace.TraceInformation("[BluetoothConnection] Scan error: {0}", e.Error.Message);
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SCAN_ERROR));
				Disconnect();
			}
			else if (e.Devices.Length == 0) {
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.SCAN_FOUND_NO_DEVICES_ERROR));
				Disconnect();
			}
			else {
				OnConnectionInfo(new LinkStatusInfoEventArgs(LinkStatusMessage.FOUND_DEVICE));
				connect(e.Devices[0].DeviceAddress.ToString());
			}
		}

		/// <summary>
		/// Connects to the serial port service of the device, keeps it as the previous dive
		/// computer and reads its stream.
		/// </summary>
		/// <param name="deviceid">Bluetooth address</param>
		private void connect(string deviceid) {
			BluetoothAddress address;
			try {
				address = BluetoothAddress.Parse(deviceid);
				_bluetoothService.SetRemotePin(DEVICE_PIN);
				_bluetoothService.Connect(address, BluetoothService.SerialPort);
				_stream = _bluetoothService.GetStream();
			}
			catch (Exception ex) {
				Trace.TraceInformation("[BluetoothConnection] Connect error: {0}", ex.Message);
				OnConnectionError(new LinkStatusErrorEventArgs(LinkStatusMessage.CONNECT_ERROR));
				Disconnect();
				return;
			}

			var storage = new AppStorage();
			storage[PREVIOUS_DEVICE_KEY] = address.ToString();
			storage.Save();

			startReading(_stream);
			connected(new BluetoothDeviceInfo(address).DeviceName, TransportProtocol.TORDEFEN2);
		}

		#endregion
	}
}
