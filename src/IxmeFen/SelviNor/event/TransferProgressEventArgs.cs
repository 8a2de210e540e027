using System;

namespace IxmeFen.SelviNor.@event {
	/// <summary>
	/// File transfer progress.
	/// </summary>
	public class TransferProgressEventArgs : EventArgs {
		/// <summary>
		/// Transfer directions, with the values of TransferDirection
		/// </summary>
		public enum TransferDirections { DeviceToPC = TransferDirection.Receive, PCToDevice = TransferDirection.Send }

		/// <summary>
		/// Direction, a TransferDirections value
		/// </summary>
		public int Direction { get; private set; }

		/// <summary>
		/// Bytes transferred so far
		/// </summary>
		public int Complete { get; private set; }

		/// <summary>
		/// Bytes to transfer in all
		/// </summary>
		public int Total { get; private set; }

		public TransferProgressEventArgs(int direction, int complete, int total) {
			Direction = direction;
			Complete = complete;
			Total = total;
		}
	}
}
