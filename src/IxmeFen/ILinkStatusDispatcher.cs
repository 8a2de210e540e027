using System;

using IxmeFen.SelviNor.@event;

namespace IxmeFen
{
    /// <summary>
    /// Link status dispatcher interface.
    /// </summary>
    public interface ILinkStatusDispatcher
    {
        /// <summary>
        /// Link info event.
        /// </summary>
        event EventHandler<LinkStatusInfoEventArgs> LinkStatusInfo;

        /// <summary>
        /// Link error event.
        /// </summary>
        event EventHandler<LinkStatusErrorEventArgs> LinkStatusError;

        /// <summary>
        /// Link file transfer progress event.
        /// </summary>
        event EventHandler<TransferProgressEventArgs> TransferProgress;
    }
}
