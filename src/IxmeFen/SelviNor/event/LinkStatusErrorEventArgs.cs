namespace IxmeFen.SelviNor.@event {
	/// <summary>
	/// Link status error, built from one LinkStatusMessage entry ("code,text") as the information is.
	/// </summary>
	public class LinkStatusErrorEventArgs : LinkStatusInfoEventArgs {
		/// <param name="message">Status message such as "160,Connect to dive computer failed."</param>
		public LinkStatusErrorEventArgs(string message) : base(message) {
		}
	}
}
