/*
 * VistALink authentication contract: Authenticate returns a bool result, IsConnectedToVista
 * reports the link, and ConnectionStateChanged passes each new status through the handler
 * delegate.
 */
namespace VBECS.Contract.Interfaces
{
    public delegate void VistAConnectionStatusEventHandler(VistAConnectionStatusEnum status);

    public enum VistAConnectionStatusEnum { Connected = 0, Disconnected = 1, Connecting = 2};

    public interface IVistALinkAuthenticationService
    {
        event VistAConnectionStatusEventHandler ConnectionStateChanged;
        bool IsConnectedToVista { get; }
        bool Authenticate();
    }
}
