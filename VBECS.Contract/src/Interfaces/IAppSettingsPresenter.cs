/*
 * Two read-only settings flags: IsBlockingCommands and BypassPivLogon.
 */
namespace VBECS.Contract.Interfaces
{
    public interface IAppSettingsPresenter
    {
        bool IsBlockingCommands { get; }

        bool BypassPivLogon { get; }
    }
}
