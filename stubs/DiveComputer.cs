// Stand-in dive computer: the device that the stand-in radio, IrDA adapter and Bluetooth LE API reach.
// The setting DIVE_COMPUTER_STANDIN="ADDRESS,NAME,LOGFILE" puts it in range (ADDRESS: 12 hex digits;
// LOGFILE: the log it holds); unset, there is no radio or adapter.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;

namespace StandIn {
	/// <summary>
	/// A dive computer that answers the Tordefen protocols, and UDS over Bluetooth LE, as the device does.
	/// </summary>
	public class DiveComputer {
		/// <summary>
		/// Firmware upload handshake as the device sees it: command, size, data blocks.
		/// </summary>
		enum Upload { None, Size, Data }

		/// <summary>
		/// The dive computer in range, or null
		/// </summary>
		public static readonly DiveComputer InRange = fromSetting(Environment.GetEnvironmentVariable("DIVE_COMPUTER_STANDIN"));

		/// <summary>
		/// Its Bluetooth LE GATT service, and the characteristic that carries DiveCAN
		/// </summary>
		public static readonly Guid GATT_SERVICE = new Guid("fe25c237-0ece-443c-b0aa-e02033e7029d");

		public static readonly Guid GATT_CHARACTERISTIC = new Guid("27b7570b-359e-45a3-91bb-cf7e70049bd2");

		public ulong Address { get; private set; }

		public string Name { get; private set; }

		string _logFile;

		Upload _upload;

		byte[] _sizeBytes = new byte[8];

		int _received;

		/// <summary>
		/// Data identifiers and their data, kept while it runs
		/// </summary>
		Dictionary<int, byte[]> _identifiers = new Dictionary<int, byte[]>();

		static DiveComputer fromSetting(string setting) {
			if (string.IsNullOrEmpty(setting)) {
				return null;
			}
			string[] parts = setting.Split(new[] { ',' }, 3);
			return new DiveComputer { Address = Convert.ToUInt64(parts[0].Replace(":", ""), 16), Name = parts[1], _logFile = parts[2] };
		}

		/// <summary>
		/// Whether the dive computer in range has this address
		/// </summary>
		public static bool Reaches(long address) {
			return InRange != null && (long)InRange.Address == address;
		}

		/// <summary>
		/// Answers a Tordefen request: "DL1" (version 2) or "W" (version 1) with the log; "DF1", the
		/// firmware size and each firmware block with "OK", the last block with the result and CRC result.
		/// </summary>
		/// <returns>The answer, or null for none</returns>
		public byte[] Answer(byte[] request) {
			string text = Encoding.ASCII.GetString(request);
			switch (_upload) {
				case Upload.None:
					if (text == "DL1" || text == "W") {
						return File.ReadAllBytes(_logFile);
					}
					if (text == "DF1") {
						_upload = Upload.Size;
						_received = 0;
						return Encoding.ASCII.GetBytes("OK");
					}
					return null;

				case Upload.Size:
					Array.Copy(request, 0, _sizeBytes, _received, Math.Min(request.Length, 8 - _received));
					_received += request.Length;
					if (_received < 8) {
						return null;
					}
					_upload = Upload.Data;
					_received = 0;
					return Encoding.ASCII.GetBytes("OK");

				default:
					_received += request.Length;
					int size = BitConverter.ToInt32(_sizeBytes, 0);
					if (_received < size) {
						return Encoding.ASCII.GetBytes("OK");
					}
					_upload = Upload.None;
					return Encoding.ASCII.GetBytes((_received == size ? "OK" : "NO") + "OK");
			}
		}

		/// <summary>
		/// Answers a UDS request: ReadDataByIdentifier (0x22) of an identifier written before,
		/// WriteDataByIdentifier (0x2E); negative (0x7F, service, code) for another service (0x11), a
		/// request of the wrong length (0x13) or an unknown identifier (0x31).
		/// </summary>
		public byte[] AnswerUds(byte[] request) {
			byte service = request[0];
			if (service != 0x22 && service != 0x2E) {
				return new byte[] { 0x7F, service, 0x11 };
			}
			if (request.Length < 3 || service == 0x22 && request.Length > 3) {
				return new byte[] { 0x7F, service, 0x13 };
			}
			int identifier = request[1] << 8 | request[2];
			if (service == 0x2E) {
				_identifiers[identifier] = request.Skip(3).ToArray();
				return new byte[] { 0x6E, request[1], request[2] };
			}
			byte[] data;
			if (!_identifiers.TryGetValue(identifier, out data)) {
				return new byte[] { 0x7F, service, 0x31 };
			}
			return new byte[] { 0x62, request[1], request[2] }.Concat(data).ToArray();
		}
	}

	/// <summary>
	/// A link's byte stream: what is written goes to the device, what is read are its answers, in order.
	/// </summary>
	class DeviceStream : Stream {
		readonly Func<byte[], byte[]> _device;

		readonly BlockingCollection<byte[]> _answers = new BlockingCollection<byte[]>();

		byte[] _answer = new byte[0];

		int _position;

		public DeviceStream(Func<byte[], byte[]> device) {
			_device = device;
		}

		public override bool CanRead { get { return true; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return !_answers.IsAddingCompleted; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		/// <summary>
		/// Blocks until the device answers; 0 once the link is closed, whatever it still holds.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			if (_answers.IsAddingCompleted) {
				return 0;
			}
			if (_position == _answer.Length) {
				byte[] answer;
				if (!_answers.TryTake(out answer, Timeout.Infinite)) {
					return 0;
				}
				_answer = answer;
				_position = 0;
			}
			int length = Math.Min(count, _answer.Length - _position);
			Array.Copy(_answer, _position, buffer, offset, length);
			_position += length;
			return length;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			if (_answers.IsAddingCompleted) {
				throw new IOException("The link is closed.");
			}
			byte[] request = new byte[count];
			Array.Copy(buffer, offset, request, 0, count);
			byte[] answer = _device(request);
			if (answer != null && answer.Length > 0) {
				_answers.Add(answer);
			}
		}

		public override void Flush() {
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException();
		}

		public override void SetLength(long value) {
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing) {
			_answers.CompleteAdding();
			base.Dispose(disposing);
		}
	}
}
