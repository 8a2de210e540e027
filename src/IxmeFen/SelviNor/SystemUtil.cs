using System;
using Microsoft.Win32;

namespace IxmeFen.SelviNor {
	/// <summary>
	/// System utilities.
	/// </summary>
	public static class SystemUtil {
		/// <summary>
		/// Information on the running operating system.
		/// </summary>
		public static class OSInfo {
			/// <summary>
			/// Registry key that holds the Windows product name and edition
			/// </summary>
			const string CURRENT_VERSION_KEY = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";

			/// <summary>
			/// Product name, or the platform where the registry has none
			/// </summary>
			public static string Name {
				get { return (string)Registry.GetValue(CURRENT_VERSION_KEY, "ProductName", null) ?? Environment.OSVersion.Platform.ToString(); }
			}

			/// <summary>
			/// Edition, empty where the registry has none
			/// </summary>
			public static string Edition {
				get { return (string)Registry.GetValue(CURRENT_VERSION_KEY, "EditionID", null) ?? string.Empty; }
			}

			/// <summary>
			/// Service pack, empty where none is installed
			/// </summary>
			public static string ServicePack {
				get { return Environment.OSVersion.ServicePack; }
			}

			/// <summary>
			/// 64 or 32
			/// </summary>
			public static int Bits {
				get { return Environment.Is64BitOperatingSystem ? 64 : 32; }
			}

			/// <summary>
			/// Version number
			/// </summary>
			public static string VersionString {
				get { return Environment.OSVersion.Version.ToString(); }
			}
		}
	}
}
