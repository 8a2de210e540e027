using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;


using DeviceEnumeration;


using IxmeFen.SelviNor.@event;
using IxmeFen.SelviNor.connection;

namespace BLEWindows10Console
{
    /// <summary>
    /// Interface for Windows 10 BLE Module
    /// </summary>
    public interface IWindows10BLE
    {
        /// <summary>
        /// Raised when a subscription to a characteristic takes effect. The argument type carries
        /// the details, so handlers should read them from there rather than assume a particular
        /// characteristic.
        /// </summary>
        event EventHandler<OnSubscribeEventArgs> OnSubscribe;
        /// <summary>
        /// Reports failures as link status errors, the same event type that ILinkStatusDispatcher
        /// uses, so one handler can serve both classic and BLE links.
        /// </summary>
        event EventHandler<LinkStatusErrorEventArgs> OnError;
        /// <summary>
        /// The string carries what the listener needs to retry over classic Bluetooth. Listeners
        /// should treat this event as a fallback path, not as an error.
        /// </summary>
        event EventHandler<string> ConnectAsClassicInstead;
        /// <summary>
        /// Raised on disconnect with no arguments, so a listener that needs the cause has to get it
        /// elsewhere.
        /// </summary>
        event EventHandler OnDisconnect;
        ObservableCollection<DeviceInformationDisplay> ResultCollection { get; set; }

        /// <summary>
            /// Prepare the sample application to start watching for advertisements
            /// </summary>
        /// <param name="address">Bluetooth address of the device.</param>
        void SetupBluetooth(ulong address);

        /// <summary>
        /// Message handler for Bluetooth State changed eager 
        /// </summary>
        /// <param name="bleDevice">Bluetooth LE device.</param>
        /// <param name="bleObject">Event source object.</param>
        /// <returns>Task creation</returns>
        Task DeviceConnectionStatusChanged(BluetoothLEDevice bleDevice, object bleObject);

        /// <summary>
        /// Method to write the data to the Bluetooth device
        /// </summary>
        /// <param name="data">byte array that needs to send to Bluetooth device/> </param>
        /// <returns>Return GattCommunicationStatus</returns>
        Task<GattCommunicationStatus> Write(byte[] data);

        /// <summary>
        /// Event that notifies when the Gatt Characteristic value that we got submitted for notification, receives
        /// the new value from the remote Bluetooth device
        /// </summary>
        event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Gets or sets the AccConfig
        /// </summary>
        GattCharacteristic accConfig { get; set; }

    }
}
