/*
 * Checks that DiveCANTransport reports each failed command through exactly one LinkStatusError,
 * still raises CommandComplete once, and does not disconnect; TestConnection answers every request
 * with the case's bytes.
 */
using System.Collections.Generic;
using Xunit;

namespace IxmeFen.Tests {
	/// <summary>
	/// DiveCANTransport's outcomes other than a positive response, with the device's answer given by the test.
	/// </summary>
	public class DiveCANTransportTests {
		/// <summary>
		/// The cases are a negative response, a reply whose identifier (F191) differs from the one
		/// asked (F190), an unparsable value, and no answer at all (null).
		/// </summary>
		[Theory]
		[InlineData("uds 1003", new byte[] { 0x7F, 0x10, 0x11 }, "506,11")]
		[InlineData("rdbi F190", new byte[] { 0x62, 0xF1, 0x91, 0x00 }, "525,RDBI message error.")]
		[InlineData("wdbi F190 XY", null, "55,Command format not recognized.")]
		[InlineData("rdbi F190", null, "50,Wait for dive computer response timed out.")]
		public void FailedCommandIsReportedAndCompletes(string command, byte[] answer, string error) {
			var connection = new TestConnection { Device = request => answer };
			var transport = new DiveCANTransport { deviceConnection = connection };
			var errors = new List<string>();
			int completed = 0;
			transport.LinkStatusError += (sender, e) => errors.Add(e.Code + "," + e.Text);
			transport.CommandComplete += (sender, e) => completed++;

			transport.SendCommand(command);

			Assert.Equal(new[] { error }, errors);
			Assert.Equal(1, completed);
			Assert.Equal(0, connection.Disconnects);
		}
	}
}
