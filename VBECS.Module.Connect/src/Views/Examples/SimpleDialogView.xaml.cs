/*
 * Creates the simple dialog example view and sets its DataContext to the injected
 * SimpleDialogViewModel.
 */
using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels.Examples;

namespace VBECS.Module.Connect.Views.Examples
{
    public partial class SimpleDialogView : UserControl
    {
        public SimpleDialogView( SimpleDialogViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
