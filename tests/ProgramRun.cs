using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace IxmeFen.Tests {
	/// <summary>
	/// Starts the built program as a user does, under Mono, with a command line on its standard input.
	/// The stand-in dive computer is out of range unless the environment given names it.
	/// </summary>
	static class ProgramRun {
		public static string Start(string arguments, string input = "", IDictionary<string, string> environment = null) {
			using (Process process = Begin(arguments, environment)) {
				var output = process.StandardOutput.ReadToEndAsync();
				try {
					process.StandardInput.WriteLine(input);
					process.StandardInput.Close();
				}
				catch (IOException) {
					// The program ended without reading a command.
				}
				if (!process.WaitForExit(30000)) {
					process.Kill();
					throw new TimeoutException("The program did not end.");
				}
				return output.Result;
			}
		}

		/// <summary>
		/// Starts the program, for a test that types at it.
		/// </summary>
		public static Process Begin(string arguments, IDictionary<string, string> environment = null) {
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxmeFen.exe") + "\" " + arguments) {
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
			};
			start.EnvironmentVariables["DIVE_COMPUTER_STANDIN"] = "";
			if (environment != null) {
				foreach (var setting in environment) {
					start.EnvironmentVariables[setting.Key] = setting.Value;
				}
			}
			return Process.Start(start);
		}
	}
}
