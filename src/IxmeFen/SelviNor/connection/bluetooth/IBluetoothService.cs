using System;

using InTheHand.Net;
using InTheHand.Net.Bluetooth;

namespace IxmeFen.SelviNor.connection.bluetooth
{
    /// <summary>
    /// Bluetooth service utility.
    /// </summary>
    public interface IBluetoothService
    {
        /// <summary>
        /// Check if BlueTooth device is connected
        /// </summary>
        /// <returns>true on connected</returns>
        bool Connected();


        /// <summary>
        /// Remove the device from bluetooth registry.
        /// </summary>
        /// <param name="address">Device bluetooth address.</param>
        /// <returns>Status of removal.</returns>
        bool RemoveDevice( BluetoothAddress address );

        /// <summary>
        /// Pair the device.
        /// </summary>
        /// <param name="address">Device bluetooth address.</param>
        /// <param name="pin">Pair pin value.</param>
        /// <returns>Status of pairing.</returns>
        bool Pair( BluetoothAddress address, string pin );


        /// <summary>
        /// Set default PIN to use with all Bluetooth devices.
        /// </summary>
        /// <param name="pin">Device PIN.</param>
        void SetRemotePin( string pin );

        /// <summary>
        /// Connect to dive computer.
        /// </summary>
        /// <param name="address">Device bluetooth address.</param>
        /// <param name="service">Service Id.</param>
        void Connect( BluetoothAddress address, Guid service );

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Start discovery of devices.
        /// </summary>
        /// <param name="onProgress">Device discovery event.</param>
        /// <param name="onComplete">Device discovery complete event.</param>
        /// <param name="discoverableOnly">
        /// True to limit discovery to discoverable devices only.
        /// </param>
        void DiscoverDevicesAsync( EventHandler<DiscoverDevicesEventArgs> onProgress, EventHandler<DiscoverDevicesEventArgs> onComplete, bool discoverableOnly );

        /// <summary>
        /// Returns the raw stream for the current connection. Reads and writes on it are only
        /// meaningful after Connect has succeeded and before Disconnect. Callers should check
        /// Connected() first, because this contract says nothing about what is returned while no
        /// device is connected. The stream belongs to the connection, so a caller that closes it
        /// may affect later use of the same link.
        /// </summary>
        System.IO.Stream GetStream();
    }
}
