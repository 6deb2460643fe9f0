using System.ComponentModel;
using System.Windows;
using VBECS.ClientDomain;
using VBECS.Contract.Interfaces;

namespace VBECS.Admin
{
    /// <summary>
    /// The main window: the workspace, status and toast regions; closing it asks every page that registered with the
    /// window-closing command
    /// </summary>
    public partial class Shell : Window
    {
        private readonly WindowClosingCompositeCommand _windowClosingCommand;

        public Shell(IToastMessagePresenter toastMessagePresenter, WindowClosingCompositeCommand windowClosingCommand)
        {
            InitializeComponent();
            DataContext = toastMessagePresenter;
            _windowClosingCommand = windowClosingCommand;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            _windowClosingCommand.Execute(e);
            base.OnClosing(e);
        }
    }
}
