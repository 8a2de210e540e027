/*
 * Drives TordefenTransport2 over a TestConnection whose device answers only what each test feeds
 * it, and collects the link error codes the transport raises.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace IxmeFen.Tests {
	/// <summary>
	/// TordefenTransport2's error branches, with the device's answers given by the test.
	/// </summary>
	public class TordefenTransport2Tests {
		/// <summary>
		/// Feeds the answers in order, on the test thread, after the command is sent. It then
		/// requires exactly one disconnect, so every error path must close the connection once.
		/// </summary>
		static List<int> run(string command, params byte[][] answers) {
			var connection = new TestConnection();
			var transport = new TordefenTransport2 { deviceConnection = connection };
			var errors = new List<int>();
			transport.LinkStatusError += (sender, e) => errors.Add(e.Code);
			transport.SendCommand(command);
			foreach (byte[] answer in answers) {
				connection.Answer(answer);
			}
			Assert.Equal(1, connection.Disconnects);
			return errors;
		}

		/// <summary>
		/// Each row answers OK to one more step before the refusal, so the code names the step that
		/// failed: 355 at the first answer, 360 at the second, and 365 when the third is OKNO.
		/// </summary>
		[Theory]
		[InlineData(355, "NO")]
		[InlineData(360, "OK", "NO")]
		[InlineData(365, "OK", "OK", "OKNO")]
		public void RejectedFirmwareUploadIsReported(int code, params string[] answers) {
			string firmware = Path.GetTempFileName();
			File.WriteAllBytes(firmware, new byte[100]);

			var errors = run("sendfirmware " + firmware, Array.ConvertAll(answers, Encoding.ASCII.GetBytes));

			File.Delete(firmware);
			Assert.Equal(new[] { code }, errors);
		}

		[Fact]
		public void LogLongerThanExpectedFails() {
			string log = Path.GetTempFileName();
			// Deleted first, so the final check shows that an oversized log leaves no file behind.
			File.Delete(log);

			Assert.Equal(new[] { 255 }, run("receivelog " + log, new byte[131201]));
			Assert.False(File.Exists(log));
		}
	}
}
