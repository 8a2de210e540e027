namespace IxmeFen
{
    /// <summary>
    /// Data received.
    /// </summary>
    public delegate void onStreamDataEventHandler( object sender, DataReceivedEventArgs e );
}
