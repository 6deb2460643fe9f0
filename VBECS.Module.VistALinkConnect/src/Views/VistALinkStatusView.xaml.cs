using System.Windows.Controls;
using VBECS.Module.VistALinkConnect.ViewModels;

namespace VBECS.Module.VistALinkConnect.Views
{
    /// <summary>
    /// The status bar's VistALink indicator: the connection state, and a button that logs on or shows the connection
    /// </summary>
    public partial class VistALinkStatusView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the VistALinkStatusView class.
        /// </summary>
        /// <param name="viewModel">The view model (it starts the log-on)</param>
        public VistALinkStatusView(VistALinkStatusViewModel viewModel)
        {
            InitializeComponent();
            // The view model comes from the container with the authentication service injected.
            // Building it starts the log-on.
            DataContext = viewModel;
        }
    }
}
