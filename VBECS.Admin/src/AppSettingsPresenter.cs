using System.Configuration;
using VBECS.Contract.Interfaces;

namespace VBECS.Admin
{
    /// <summary>
    /// The client's settings (appSettings IsBlockingCommands and BypassPivLogon)
    /// </summary>
    public class AppSettingsPresenter : IAppSettingsPresenter
    {
        public bool IsBlockingCommands => bool.Parse(ConfigurationManager.AppSettings["IsBlockingCommands"]);

        public bool BypassPivLogon => bool.Parse(ConfigurationManager.AppSettings["BypassPivLogon"]);
    }
}
