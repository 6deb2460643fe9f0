using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using VBECS.ClientDomain;
using VBECS.Contract.Models.ToastMessage;

namespace VBECS.Admin
{
    /// <summary>
    /// The main window: the workspace, status and toast regions, each toast with its action buttons and a close button;
    /// closing it asks every page that registered with the window-closing command
    /// </summary>
    public partial class Shell : Window
    {
        private readonly ToastMessagePresenter _toastMessagePresenter;
        private readonly WindowClosingCompositeCommand _windowClosingCommand;

        public Shell(ToastMessagePresenter toastMessagePresenter, WindowClosingCompositeCommand windowClosingCommand)
        {
            InitializeComponent();
            DataContext = _toastMessagePresenter = toastMessagePresenter;
            _windowClosingCommand = windowClosingCommand;
        }

        private void on_toast_action_click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            _toastMessagePresenter.RunAction((ToastMessageBase)button.Tag, (ToastMessageAction)button.DataContext);
        }

        private void on_toast_close_click(object sender, RoutedEventArgs e)
        {
            _toastMessagePresenter.Close((ToastMessageBase)((Button)sender).DataContext);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            _windowClosingCommand.Execute(e);
            base.OnClosing(e);
        }
    }
}
