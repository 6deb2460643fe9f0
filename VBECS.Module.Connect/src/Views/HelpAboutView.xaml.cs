using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels;

namespace VBECS.Module.Connect.Views
{
    /// <summary>
    /// Help About: the versions and environment of VBECS
    /// </summary>
    public partial class HelpAboutView : UserControl
    {
        /// <summary>
        /// The view model comes from the container and becomes the DataContext.
        /// </summary>
        public HelpAboutView( HelpAboutViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
