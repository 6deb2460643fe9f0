namespace renrelio.vbecs.Control.Controls.VistaLinkStatusControl
{
    /// <summary>
    /// The state of the VistALink connection the status bar shows
    /// </summary>
    public enum VistaLinkStatus
    {
        Connected,
        Connecting,
        Disconnected
    }
}
