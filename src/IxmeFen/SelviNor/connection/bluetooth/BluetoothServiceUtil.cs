/*
 * Wraps one 32feet.NET BluetoothClient behind IBluetoothService for BluetoothConnection, which
 * sets the PIN, connects to the serial port service and then takes the stream, all on this one
 * client. Pairing and removal go through BluetoothSecurity and need no client.
 */
using System;
using System.IO;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace IxmeFen.SelviNor.connection.bluetooth {
	/// <summary>
	/// Bluetooth service utility on 32feet.NET: one RFCOMM client.
	/// </summary>
	public class BluetoothServiceUtil : IBluetoothService {
		/// <summary>
		/// Bluetooth client
		/// </summary>
		BluetoothClient _bluetoothClient;

		/// <exception cref="PlatformNotSupportedException">No Bluetooth radio</exception>
		public BluetoothServiceUtil() {
			// The client is made here, so a machine with no radio fails at construction;
			// BluetoothConnection catches that and reports it.
			_bluetoothClient = new BluetoothClient();
		}

		public bool Connected() {
			return _bluetoothClient.Connected;
		}

		public bool RemoveDevice(BluetoothAddress address) {
			return BluetoothSecurity.RemoveDevice(address);
		}

		public bool Pair(BluetoothAddress address, string pin) {
			return BluetoothSecurity.PairRequest(address, pin);
		}

		public void SetRemotePin(string pin) {
			_bluetoothClient.SetPin(pin);
		}

		public void Connect(BluetoothAddress address, Guid service) {
			_bluetoothClient.Connect(address, service);
		}

		public void Disconnect() {
			_bluetoothClient.Close();
		}

		public void DiscoverDevicesAsync(EventHandler<DiscoverDevicesEventArgs> onProgress, EventHandler<DiscoverDevicesEventArgs> onComplete, bool discoverableOnly) {
			var component = new BluetoothComponent(_bluetoothClient);
			component.DiscoverDevicesProgress += onProgress;
			component.DiscoverDevicesComplete += onComplete;
			// Asks for up to 255 devices, authenticated, remembered and unknown alike; the list
			// arrives in onComplete.
			component.DiscoverDevicesAsync(255, true, true, true, discoverableOnly, null);
		}

		public Stream GetStream() {
			return _bluetoothClient.GetStream();
		}
	}
}
