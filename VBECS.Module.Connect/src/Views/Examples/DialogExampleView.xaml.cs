/*
 * Creates the dialog example view and sets its DataContext to the injected DialogExampleViewModel.
 */
using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels.Examples;

namespace VBECS.Module.Connect.Views.Examples
{
    public partial class DialogExampleView : UserControl
    {
        public DialogExampleView( DialogExampleViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
