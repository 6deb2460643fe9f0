/*
 * Supplies the read-only VistALink connection-parameters dialog. The constructor copies the user
 * name, endpoint, DUZ, division code and server info from the user context once. Because the
 * properties are get-only, they do not follow later changes to that context.
 * DropVistAConnectionCommand clears the identity manager's current token.
 */
using Prism.Commands;
using Prism.Mvvm;
using VBECS.Common2.ClientContext;
using VBECS.Contract.Interfaces;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Module.VistALinkConnect.ViewModels
{
    public class VistAPropertiesViewModel : BindableBase
    {
        #region Initialize

        private readonly IVistAUserIdentityManager _identityManager;

        public VistAPropertiesViewModel(IUserContext userContext, IVistAUserIdentityManager identityManager)
        {
            _identityManager = identityManager;
            // VistAUserIdentity and its EndPoint are dereferenced directly, so an identity must
            // exist before this is built. The status view model resolves it only while the status
            // is Connected.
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

        /// <summary>
        /// Drops the VistA identity's token: the identity manager then tells the module that the VistA connection is lost
        /// </summary>
        private void on_drop_vista_connection()
        {
            _identityManager.UpdateCurrentToken(null);
        }

        public DelegateCommand DropVistAConnectionCommand { get; }

        #endregion

        public string WindowCaption { get; } = "VistALink Connection Parameters";

        public string UserName { get; }

        public string Address { get; }

        public int PortNumber { get; }

        public string Duz { get; }

        public string CurrentDivisionCode { get; }

        /// <summary>
        /// Built from the two snapshot values; for example, Address "srv" and PortNumber 8000 give
        /// "srv:8000".
        /// </summary>
        public string Endpoint => $"{Address}:{PortNumber}";

        public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }
    }
}
