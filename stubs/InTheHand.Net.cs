// Stand-in for 32feet.NET (InTheHand.Net), which no registry here serves: only the members that the
// program calls. Its radio and IrDA adapter reach the stand-in dive computer (DiveComputer.cs); with
// none in range there is no radio and no adapter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using StandIn;

namespace InTheHand.Net {
	/// <summary>
	/// A Bluetooth device address, 48 bits.
	/// </summary>
	public class BluetoothAddress {
		readonly long _address;

		public BluetoothAddress(long address) {
			_address = address;
		}

		/// <summary>
		/// Reads 12 hex digits, with or without colons between the bytes.
		/// </summary>
		public static BluetoothAddress Parse(string address) {
			return new BluetoothAddress(long.Parse(address.Replace(":", ""), NumberStyles.HexNumber));
		}

		public long ToInt64() {
			return _address;
		}

		public override string ToString() {
			return _address.ToString("X12");
		}
	}

	/// <summary>
	/// An IrDA device address, 32 bits.
	/// </summary>
	public class IrDAAddress {
		public IrDAAddress(int address) {
			Address = address;
		}

		internal int Address { get; private set; }
	}

	/// <summary>
	/// A service of an IrDA device.
	/// </summary>
	public class IrDAEndPoint {
		public IrDAEndPoint(IrDAAddress irdaDeviceAddress, string serviceName) {
			Address = irdaDeviceAddress;
			ServiceName = serviceName;
		}

		public IrDAAddress Address { get; private set; }

		public string ServiceName { get; private set; }
	}
}

namespace InTheHand.Net.Bluetooth {
	/// <summary>
	/// Bluetooth service class ids.
	/// </summary>
	public static class BluetoothService {
		public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
	}

	/// <summary>
	/// Pairing with remote devices. The stand-in dive computer starts paired.
	/// </summary>
	public static class BluetoothSecurity {
		static readonly HashSet<long> _paired = new HashSet<long>();

		static BluetoothSecurity() {
			if (DiveComputer.InRange != null) {
				_paired.Add((long)DiveComputer.InRange.Address);
			}
		}

		internal static bool IsPaired(BluetoothAddress device) {
			return _paired.Contains(device.ToInt64());
		}

		public static bool PairRequest(BluetoothAddress device, string pin) {
			if (pin == null || !DiveComputer.Reaches(device.ToInt64())) {
				return false;
			}
			_paired.Add(device.ToInt64());
			return true;
		}

		public static bool RemoveDevice(BluetoothAddress device) {
			return _paired.Remove(device.ToInt64());
		}
	}

	/// <summary>
	/// The devices a discovery found.
	/// </summary>
	public class DiscoverDevicesEventArgs : AsyncCompletedEventArgs {
		public DiscoverDevicesEventArgs(InTheHand.Net.Sockets.BluetoothDeviceInfo[] devices, Exception error) : base(error, false, null) {
			Devices = devices;
		}

		public InTheHand.Net.Sockets.BluetoothDeviceInfo[] Devices { get; private set; }
	}

	/// <summary>
	/// Discovery that reports through events, from a thread of its own.
	/// </summary>
	public class BluetoothComponent {
		public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesProgress;

		public event EventHandler<DiscoverDevicesEventArgs> DiscoverDevicesComplete;

		public BluetoothComponent(InTheHand.Net.Sockets.BluetoothClient client) {
		}

		public void DiscoverDevicesAsync(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly, object state) {
			ThreadPool.QueueUserWorkItem(_ => {
				var devices = new List<InTheHand.Net.Sockets.BluetoothDeviceInfo>();
				if (DiveComputer.InRange != null) {
					devices.Add(new InTheHand.Net.Sockets.BluetoothDeviceInfo(new BluetoothAddress((long)DiveComputer.InRange.Address)));
				}
				var e = new DiscoverDevicesEventArgs(devices.ToArray(), null);
				if (DiscoverDevicesProgress != null) {
					DiscoverDevicesProgress(this, e);
				}
				if (DiscoverDevicesComplete != null) {
					DiscoverDevicesComplete(this, e);
				}
			});
		}
	}
}

namespace InTheHand.Net.Sockets {
	using InTheHand.Net.Bluetooth;

	/// <summary>
	/// A remote Bluetooth device.
	/// </summary>
	public class BluetoothDeviceInfo {
		public BluetoothDeviceInfo(BluetoothAddress address) {
			DeviceAddress = address;
		}

		public BluetoothAddress DeviceAddress { get; private set; }

		/// <summary>
		/// The device's name, or its address where it does not answer.
		/// </summary>
		public string DeviceName {
			get { return DiveComputer.Reaches(DeviceAddress.ToInt64()) ? DiveComputer.InRange.Name : DeviceAddress.ToString(); }
		}
	}

	/// <summary>
	/// A Bluetooth RFCOMM client.
	/// </summary>
	public class BluetoothClient : DeviceClient {
		string _pin;

		/// <exception cref="PlatformNotSupportedException">No radio</exception>
		public BluetoothClient() {
			if (DiveComputer.InRange == null) {
				throw new PlatformNotSupportedException("No supported Bluetooth protocol stack found.");
			}
		}

		public bool Connected {
			get { return _stream != null && _stream.CanWrite; }
		}

		public void SetPin(string pin) {
			_pin = pin;
		}

		/// <summary>
		/// Connects to a service of the device, pairing first with the PIN set where it is not paired.
		/// </summary>
		public void Connect(BluetoothAddress address, Guid service) {
			if (!DiveComputer.Reaches(address.ToInt64()) || service != BluetoothService.SerialPort
				|| !BluetoothSecurity.IsPaired(address) && !BluetoothSecurity.PairRequest(address, _pin)) {
				throw new SocketException((int)SocketError.TimedOut);
			}
			_stream = new DeviceStream(DiveComputer.InRange.Answer);
		}
	}

	/// <summary>
	/// An IrDA device in range.
	/// </summary>
	public class IrDADeviceInfo {
		internal IrDADeviceInfo(IrDAAddress address, string name) {
			DeviceAddress = address;
			DeviceName = name;
		}

		public IrDAAddress DeviceAddress { get; private set; }

		public string DeviceName { get; private set; }
	}

	/// <summary>
	/// An IrDA client. The stand-in dive computer's IrDA address is the low 32 bits of its
	/// Bluetooth address, and it offers the IrCOMM service.
	/// </summary>
	public class IrDAClient : DeviceClient {
		/// <exception cref="SocketException">No IrDA adapter</exception>
		public IrDAClient() {
			if (DiveComputer.InRange == null) {
				throw new SocketException((int)SocketError.AddressFamilyNotSupported);
			}
		}

		public IrDADeviceInfo[] DiscoverDevices(int maxDevices) {
			return new[] { new IrDADeviceInfo(new IrDAAddress((int)DiveComputer.InRange.Address), DiveComputer.InRange.Name) };
		}

		public void Connect(IrDAEndPoint remoteEP) {
			if (remoteEP.Address.Address != (int)DiveComputer.InRange.Address || remoteEP.ServiceName != "IrDA:IrCOMM") {
				throw new SocketException((int)SocketError.TimedOut);
			}
			_stream = new DeviceStream(DiveComputer.InRange.Answer);
		}
	}

	/// <summary>
	/// What both clients share: the stream of the link to the stand-in dive computer.
	/// </summary>
	public abstract class DeviceClient {
		protected Stream _stream;

		public Stream GetStream() {
			return _stream;
		}

		public void Close() {
			if (_stream != null) {
				_stream.Close();
			}
		}
	}
}
