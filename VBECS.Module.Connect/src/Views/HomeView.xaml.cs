/*
 * Builds the home view, registered under "HomeView", and binds it to its injected HomeViewModel.
 */
using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels;

namespace VBECS.Module.Connect.Views
{
    public partial class HomeView : UserControl
    {
        public HomeView( HomeViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
