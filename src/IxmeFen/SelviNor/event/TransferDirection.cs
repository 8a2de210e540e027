namespace IxmeFen.SelviNor.@event
{
    /// <summary>
    /// Direction of file transfer.
    /// </summary>
    public static class TransferDirection
    {
        /// <summary>
        /// Receiving data.
        /// </summary>
        public const int Receive = -1;

        /// <summary>
        /// Sending data.
        /// </summary>
        public const int Send = 1;
    }
}
