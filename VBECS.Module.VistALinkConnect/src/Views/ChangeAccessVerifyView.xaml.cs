using System.ComponentModel;
using System.Windows;
using VBECS.Module.VistALinkConnect.ViewModels;

namespace VBECS.Module.VistALinkConnect.Views
{
    /// <summary>
    /// The dialog for changing the VistA verify code
    /// </summary>
    public partial class ChangeAccessVerifyView : Window
    {
        /// <summary>
        /// Initializes a new instance of the ChangeAccessVerifyView class; it closes with the DialogResult its view model sets.
        /// </summary>
        public ChangeAccessVerifyView()
        {
            InitializeComponent();
            // The new data context must be non-null and implement INotifyPropertyChanged, or the
            // cast throws.
            DataContextChanged += (sender, e) => ((INotifyPropertyChanged)e.NewValue).PropertyChanged += on_view_model_property_changed;
        }

        private void on_view_model_property_changed(object sender, PropertyChangedEventArgs e)
        {
            // Setting Window.DialogResult closes a window shown as a dialog.
            if (e.PropertyName == nameof(ChangeAccessVerifyViewModel.DialogResult))
                DialogResult = ((ChangeAccessVerifyViewModel)sender).DialogResult;
        }
    }
}
