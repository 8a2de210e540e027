// Stand-in for the DeviceEnumeration sample's DeviceInformationDisplay, which no registry serves.
using Windows.Devices.Enumeration;

namespace DeviceEnumeration {
	/// <summary>
	/// A device's information, for display.
	/// </summary>
	public class DeviceInformationDisplay {
		public DeviceInformationDisplay(DeviceInformation deviceInfoIn) {
			DeviceInformation = deviceInfoIn;
		}

		public DeviceInformation DeviceInformation { get; private set; }

		public string Id {
			get { return DeviceInformation.Id; }
		}

		public string Name {
			get { return DeviceInformation.Name; }
		}
	}
}
