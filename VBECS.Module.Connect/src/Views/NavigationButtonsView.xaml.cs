/*
 * Builds the navigation buttons view shown in the home region and binds it to its injected
 * NavigationButtonsViewModel.
 */
using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels;

namespace VBECS.Module.Connect.Views
{
    public partial class NavigationButtonsView : UserControl
    {
        public NavigationButtonsView( NavigationButtonsViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
