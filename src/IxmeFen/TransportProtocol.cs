namespace IxmeFen
{
    /// <summary>
    /// Values for IDeviceConnection.DeviceTransportProtocol
    /// </summary>
    public static class TransportProtocol
    {
        /// <summary>
        /// Value indicating no transport protocol.
        /// </summary>
        public const int NONE = -1;
        /// <summary>
        /// Value indicating device supports Tordefen serial protocol version 1 (Atmel chip).
        /// </summary>
        public const int TORDEFEN1 = 0;
        /// <summary>
        /// Value indicating device supports Tordefen serial protocol version 2 (STM chip).
        /// </summary>
        public const int TORDEFEN2 = 1;
        /// <summary>
        /// Value indicating device supports DiveCAN protocol.
        /// </summary>
        public const int DIVECAN = 2;
        /// <summary>
        /// Value indicating device supports FAKE protocol.
        /// </summary>
        public const int FAKE = 3;
    }
}
