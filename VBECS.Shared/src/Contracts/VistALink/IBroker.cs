namespace VBECS.Shared.Contracts.VistALink {
    // A connection to VistA that signs a user on
    public interface IBroker : System.IDisposable {
    }

    // Tells whether a broker is connected and signed on
    public delegate void UpdateStatusEventHandler(bool connected);
}
