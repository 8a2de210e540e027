/*
 * Runs the program through ProgramRun.Start with the fake dive computer (-p fake) and checks its
 * printed output and the files it writes. Each test gets a fresh temporary folder, which the
 * constructor creates and Dispose deletes with all it holds.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IxmeFen.Tests {
	/// <summary>
	/// The program's jobs through the fake dive computer and its options.
	/// </summary>
	public class FakeConnectionTests : IDisposable {
		readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public FakeConnectionTests() {
			Directory.CreateDirectory(_folder);
		}

		public void Dispose() {
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void ReceiveLogWritesTheFakeLog() {
			// The "logs" subfolder is not created here, so the run itself must create it.
			string log = Path.Combine(_folder, "logs", "dive.bin");

			string output = ProgramRun.Start("-p fake", "receivelog " + log);

			// The fake log is 131200 bytes, each the low 8 bits of its index: 0 to 255, then 0
			// again.
			Assert.Equal(Enumerable.Range(0, 131200).Select(i => (byte)i), File.ReadAllBytes(log));
			Assert.Contains("[Receive] 131200/131200\n[Info #205] Download from dive computer complete.\n[INFO #99] Dive Computer Disconnected", output);
		}

		[Fact]
		public void SendFirmwareSendsEveryBlock() {
			string firmware = Path.Combine(_folder, "firmware.bin");
			File.WriteAllBytes(firmware, new byte[5000]);

			string output = ProgramRun.Start("-p fake", "sendfirmware " + firmware);

			// 5000 bytes go in 2048-byte blocks: 2048, 4096, then the last 904 bytes reach 5000.
			Assert.Contains("[Send] 2048/5000\n[Send] 4096/5000\n[Send] 5000/5000\n[Info #310] Send to dive computer complete.", output);
		}

		[Fact]
		public void LogFileHoldsOnlyThisRun() {
			string trace = Path.Combine(_folder, "trace.txt");
			// Writing earlier text first shows whether the run overwrites the trace file or
			// appends to it.
			File.WriteAllText(trace, "an earlier run");

			ProgramRun.Start("-l " + trace + " -p fake -u");

			string text = File.ReadAllText(trace);
			Assert.DoesNotContain("an earlier run", text);
			Assert.Contains("[Main] Dive Connector PC v", text);
			Assert.Matches(@"\[Main\] .* (32|64)-bit v\d", text);
			Assert.Contains("[INFO #99] Dive Computer Disconnected", text);
		}

		[Theory]
		[InlineData("-p", "[Error] Option '-p' requires an argument")]
		[InlineData("-p nonsense", "[Error] Argument 'nonsense' not valid for option '-p'")]
		public void WrongProtocolArgumentIsReported(string arguments, string error) {
			// The output must be the error line alone, with no other text.
			Assert.Equal(error + "\n", ProgramRun.Start(arguments));
		}

		[Fact]
		public void VersionIsPrinted() {
			Assert.Matches(@"^Dive Connector PC v\d+\.\d+\.\d+\.\d+\n$", ProgramRun.Start("-v"));
		}
	}
}
