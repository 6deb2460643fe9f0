using System.Windows;

namespace VBECS.Module.VistALinkConnect.Views
{
    public partial class VistAPropertiesView
    {
        /// <summary>
        /// Initializes a new instance of the VistAPropertiesView class.
        /// </summary>
        public VistAPropertiesView()
        {
            // Loads the XAML; named elements are unusable before this call.
            InitializeComponent();
        }

        #region Event handlers

        /// <summary>
        /// Event handler for the Close button click command.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void on_close_window_button_click(object sender, RoutedEventArgs e)
        {
            // Closes without setting a result.
            Close();
        }
        #endregion
    }
}
