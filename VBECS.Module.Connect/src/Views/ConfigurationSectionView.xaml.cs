using System.Windows.Controls;
using VBECS.Module.Connect.ViewModels;

namespace VBECS.Module.Connect.Views
{
    /// <summary>
    /// The frame of a navigation button's views: the section header, back, refresh and home, and the configuration section region
    /// </summary>
    public partial class ConfigurationSectionView : UserControl
    {
        /// <summary>
        /// The view model comes from the container and becomes the DataContext that the XAML
        /// bindings resolve against.
        /// </summary>
        public ConfigurationSectionView( ConfigurationSectionViewModel viewModel )
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
