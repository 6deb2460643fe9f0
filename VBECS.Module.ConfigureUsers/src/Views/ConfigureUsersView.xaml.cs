/*
 * Code-behind of the user-configuration view, which binds its XAML to the view model passed in.
 */
using System.Windows.Controls;
using VBECS.Module.ConfigureUsers.ViewModels;

namespace VBECS.Module.ConfigureUsers.Views
{
    public partial class ConfigureUsersView : UserControl
    {
        public ConfigureUsersView(ConfigureUsersViewModel viewModel)
        {
            InitializeComponent();
            // Bindings with no explicit source resolve against this view model.
            DataContext = viewModel;
        }
    }
}
