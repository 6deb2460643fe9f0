/*
 * Code-behind that receives its view model by constructor injection and sets it as DataContext for
 * bindings.
 */
using VBECS.Module.ConfigureDivisions.ViewModels;
using System.Windows.Controls;
namespace VBECS.Module.ConfigureDivisions.Views
{
    public partial class ConfigureDivisionsView : UserControl
    {
        public ConfigureDivisionsView(ConfigureDivisionsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
