using System;


using IxmeFen.SelviNor.@event;

namespace IxmeFen.SelviNor.connection
{
    /// <summary>
    /// Device connection interface.
    /// </summary>
    public interface IDeviceConnection : ILinkStatusDispatcher
    {
        /// <summary>
        /// Device connected event.
        /// </summary>
        event EventHandler DeviceConnected;

        /// <summary>
        /// Device disconnected event.
        /// </summary>
        event EventHandler DeviceDisconnected;

        /// <summary>
        /// Data received event.
        /// </summary>
        event EventHandler<DataReceivedEventArgs> DataReceived;

        /// <summary>
        /// Connect to device.
        /// </summary>
        void Connect(string deviceid);

        /// <summary>
        /// Disconnect.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Send bytes to remote.
        /// </summary>
        /// <param name="data">Bytes to send.</param>
        void Send(Byte[] data);

        /// <summary>
        /// Get the device transport protocol.
        /// </summary>
        int DeviceTransportProtocol { get; }

        /// <summary>
        /// Removes device from BT registry
        /// </summary>
        /// <param name="deviceid">Device ID</param>
        void UnPair(string deviceid);
    }
}
