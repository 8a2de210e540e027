using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace IxmeFen.Tests {
	/// <summary>
	/// The connections to the stand-in dive computer.
	/// </summary>
	public class StandInDiveComputerTests : IDisposable {
		const string ADDRESS = "0080E1F00001";

		readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		readonly byte[] _log = new byte[131200];

		readonly Dictionary<string, string> _environment;

		public StandInDiveComputerTests() {
			Directory.CreateDirectory(_folder);
			new Random().NextBytes(_log);
			File.WriteAllBytes(Path.Combine(_folder, "device.bin"), _log);
			_environment = new Dictionary<string, string> {
				{ "DIVE_COMPUTER_STANDIN", ADDRESS + ",Tordefen DC," + Path.Combine(_folder, "device.bin") },
				{ "XDG_CONFIG_HOME", _folder }
			};
		}

		/// <summary>
		/// The Windows registry stand-in that the README's bluetooth_le start names
		/// </summary>
		static readonly string REGISTRY = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/registry"));

		public void Dispose() {
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// Runs the program once, typing a single receivelog command that writes into the test
		/// folder, and returns everything it printed.
		/// </summary>
		string receiveLog(string arguments, string file) {
			return ProgramRun.Start(arguments, "receivelog " + Path.Combine(_folder, file), _environment);
		}

		[Fact]
		public void ReceiveLogOverBluetooth() {
			string output = receiveLog("-p bluetooth -d " + ADDRESS, "log.bin");

			Assert.Contains("[Info #120] Connected to [Tordefen DC]\n[Info #105] Tordefen connection to dive computer.", output);
			Assert.Equal(_log, File.ReadAllBytes(Path.Combine(_folder, "log.bin")));
		}

		[Fact]
		public void PreviousDiveComputerIsKept() {
			// The first run, with -d, must leave the address where the second run, without -d,
			// finds it.
			receiveLog("-p bluetooth -d " + ADDRESS, "first.bin");

			string output = receiveLog("-p bluetooth", "second.bin");

			Assert.Contains("[Info #125] Connecting to previous dive computer.\n[Info #120] Connected to [Tordefen DC]", output);
			Assert.Equal(_log, File.ReadAllBytes(Path.Combine(_folder, "second.bin")));
		}

		[Fact]
		public void NoRadioIsReported() {
			// Without this setting, the default that ProgramRun.Begin sets stays in force, and the
			// program should find no radio.
			_environment.Remove("DIVE_COMPUTER_STANDIN");

			Assert.Contains("[Error #151] Bluetooth radio not available.\n[INFO #99] Dive Computer Disconnected", receiveLog("-p bluetooth -d " + ADDRESS, "log.bin"));
		}

		[Fact]
		public void WrongAddressFailsToConnect() {
			Assert.Contains("[Error #160] Connect to dive computer failed.\n[INFO #99] Dive Computer Disconnected", receiveLog("-p bluetooth -d 0080E1F00002", "log.bin"));
		}

		[Fact]
		public void UnPairRemovesTheDevice() {
			string trace = Path.Combine(_folder, "trace.txt");

			ProgramRun.Start("-p bluetooth -u -d " + ADDRESS + " -l " + trace, "", _environment);

			Assert.Contains("Remove device " + ADDRESS + ": True", File.ReadAllText(trace));
		}

		[Fact]
		public void ReceiveLogOverIrda() {
			string output = receiveLog("-p irda", "log.bin");

			Assert.Contains("[Info #120] Connected to [Tordefen DC]\n[Info #105] Tordefen connection to dive computer.", output);
			Assert.Equal(_log, File.ReadAllBytes(Path.Combine(_folder, "log.bin")));
		}

		[Fact]
		public void NoIrdaAdapterIsReported() {
			_environment.Remove("DIVE_COMPUTER_STANDIN");

			Assert.Contains("[Error #150] IrDA adapter not available.\n[INFO #99] Dive Computer Disconnected", receiveLog("-p irda", "log.bin"));
		}

		[Fact]
		public void BluetoothLeFallsBackToClassic() {
			_environment["MONO_REGISTRY_PATH"] = REGISTRY;

			string output = receiveLog("-p bluetooth_le -d 0080E1F00002", "log.bin");

			Assert.Contains("[Info #100] Connecting to dive computer...\n[Info #100] Connecting to dive computer...\n[Error #160] Connect to dive computer failed.\n[INFO #99]", output);
		}

		[Fact]
		public void BluetoothLeOnWindows81Connects() {
			string registry = Path.Combine(_folder, "registry");
			string values = "LocalMachine/software/microsoft/windows nt/currentversion/values.xml";
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(registry, values)));
			File.WriteAllText(Path.Combine(registry, values), File.ReadAllText(Path.Combine(REGISTRY, values)).Replace("Windows 10 Pro", "Windows 8.1 Pro"));
			_environment["MONO_REGISTRY_PATH"] = registry;

			string output = ProgramRun.Start("-p bluetooth_le -d " + ADDRESS, "", _environment);

			Assert.Contains("[Info #120] Connected to [Tordefen DC]\n[Info #106] Dive CAN connection to dive computer.", output);
		}

		[Fact]
		public void DiveCanWriteThenReadBack() {
			_environment["MONO_REGISTRY_PATH"] = REGISTRY;

			// Begin rather than Start, because each command's answer must be read before the next
			// command is typed.
			using (Process program = ProgramRun.Begin("-p bluetooth_le -d " + ADDRESS, _environment)) {
				program.StandardInput.WriteLine("wdbi F190 414243");
				Assert.Equal("[Info #511] WDBI returned successfully.", lineStartingWith(program, "[Info #511]"));
				program.StandardInput.WriteLine("rdbi F190");
				// The read must return the bytes just written under the same identifier, as hex.
				Assert.Equal("[Info #521] 414243", lineStartingWith(program, "[Info #521]"));
				// Closing standard input ends the program, which then reports the disconnection.
				program.StandardInput.Close();
				Assert.NotNull(lineStartingWith(program, "[INFO #99]"));
			}
		}

		/// <summary>
		/// Reads the program's output up to the line that starts so; null where it ends first.
		/// </summary>
		static string lineStartingWith(Process program, string start) {
			// ReadLine blocks, so the reading runs as a task that can be waited on with a time
			// limit.
			var read = Task.Run(() => {
				string line;
				while ((line = program.StandardOutput.ReadLine()) != null && !line.StartsWith(start)) {
				}
				return line;
			});
			Assert.True(read.Wait(30000), "No line starting with " + start);
			return read.Result;
		}
	}
}
