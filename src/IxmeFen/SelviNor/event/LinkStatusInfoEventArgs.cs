using System;

namespace IxmeFen.SelviNor.@event {
	/// <summary>
	/// Link status information, built from one LinkStatusMessage entry ("code,text").
	/// </summary>
	public class LinkStatusInfoEventArgs : EventArgs {
		/// <summary>
		/// Status code, the number before the first comma
		/// </summary>
		public int Code { get; private set; }

		/// <summary>
		/// Status text, everything after the first comma
		/// </summary>
		public string Text { get; private set; }

		/// <param name="message">Status message such as "205,Download from dive computer complete."</param>
		public LinkStatusInfoEventArgs(string message) {
			int comma = message.IndexOf(',');
			Code = int.Parse(message.Substring(0, comma));
			Text = message.Substring(comma + 1);
		}
	}
}
