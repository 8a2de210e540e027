// Stand-in for the DeviceEnumeration sample's DeviceInformationDisplay, which no registry serves.
namespace DeviceEnumeration {
	/// <summary>
	/// A device's information, for display.
	/// </summary>
	public class DeviceInformationDisplay {
	}
}
