using Prism.Commands;
using Prism.Mvvm;
using VBECS.Common2.ClientContext;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Module.VistALinkConnect.ViewModels
{
    public class VistAPropertiesViewModel : BindableBase
    {
        #region Initialize

        public VistAPropertiesViewModel(IUserContext userContext)
        {
            UserName = userContext.VistAUserIdentity.Name;
            Address = userContext.VistAUserIdentity.EndPoint.Address;
            PortNumber = userContext.VistAUserIdentity.EndPoint.PortNumber;
            Duz = userContext.VistAUserIdentity.Duz;
            CurrentDivisionCode = userContext.CurrentDivisionCode;
            ServerInfo = userContext.VistAUserIdentity.ServerInfo;

            DropVistAConnectionCommand = new DelegateCommand(on_drop_vista_connection);
        }
        #endregion

        #region Callbacks

        #endregion

        #region DelegateCommands

        private void on_drop_vista_connection()
        {
        }

        public DelegateCommand DropVistAConnectionCommand { get; }

        #endregion

        public string WindowCaption { get; } = "VistALink Connection Parameters";

        public string UserName { get; }

        public string Address { get; }

        public int PortNumber { get; }

        public string Duz { get; }

        public string CurrentDivisionCode { get; }

        public string Endpoint => $"{Address}:{PortNumber}";

        public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }
    }
}
