using System;


using IxmeFen.SelviNor.connection;

namespace IxmeFen
{
    /// <summary>
    /// Protocol interface.
    /// </summary>
    public interface IDeviceTransport : ILinkStatusDispatcher
    {
        /// <summary>
        /// Command complete event.
        /// </summary>
        event EventHandler CommandComplete;

        /// <summary>
        /// Execute command line.
        /// </summary>
        /// <param name="commandLine">Command string.</param>
        void SendCommand(string commandLine);

        /// <summary>
        /// Set device connection.
        /// </summary>
        IDeviceConnection deviceConnection { set; }
    }
}
