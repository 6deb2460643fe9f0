using System.ComponentModel;
using System.Windows;
using VBECS.Module.VistALinkConnect.ViewModels;

namespace VBECS.Module.VistALinkConnect.Views
{
    /// <summary>
    /// The VistA log-on dialog: the server's intro text, and the access and verify codes unless in PIV mode
    /// </summary>
    public partial class AccessVerifyView : Window
    {
        /// <summary>
        /// Initializes a new instance of the AccessVerifyView class; it closes with the DialogResult its view model sets.
        /// </summary>
        public AccessVerifyView()
        {
            InitializeComponent();
            // The new data context must be non-null and implement INotifyPropertyChanged, or the
            // cast throws.
            DataContextChanged += (sender, e) => ((INotifyPropertyChanged)e.NewValue).PropertyChanged += on_view_model_property_changed;
        }

        private void on_view_model_property_changed(object sender, PropertyChangedEventArgs e)
        {
            // Setting Window.DialogResult closes a window shown as a dialog.
            if (e.PropertyName == nameof(AccessVerifyViewModel.DialogResult))
                DialogResult = ((AccessVerifyViewModel)sender).DialogResult;
        }
    }
}
