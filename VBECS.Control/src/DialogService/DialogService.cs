using System;
using System.Collections.Generic;
using System.Windows;

namespace renrelio.vbecs.Control.DialogService
{
    /// <summary>
    /// Shows message boxes and the dialog windows of view models, owned by the application's main window
    /// </summary>
    public class DialogService
    {
        private readonly IDictionary<Type, Type> _windowTypes = new Dictionary<Type, Type>();

        /// <summary>
        /// The one dialog service of the application
        /// </summary>
        public static DialogService Instance { get; } = new DialogService();

        /// <summary>
        /// Names the window class that <see cref="ShowDialog"/> opens for a view model class
        /// </summary>
        /// <param name="viewModelType">The view model class</param>
        /// <param name="windowType">The window class (a Window with a parameterless constructor)</param>
        public void RegisterWindowViewModelMapping(Type viewModelType, Type windowType)
        {
            _windowTypes[viewModelType] = windowType;
        }

        /// <summary>
        /// Shows a message box over the main window and returns the user's answer
        /// </summary>
        public MessageBoxResult ShowMessageBox(string text, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            var owner = get_owner();
            return owner == null
                ? MessageBox.Show(text, caption, button, icon, defaultResult)
                : MessageBox.Show(owner, text, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Opens the window registered for the view model's class as a modal dialog bound to the view model
        /// </summary>
        /// <param name="viewModel">The dialog's view model (its DataContext)</param>
        /// <returns>The window's DialogResult</returns>
        public bool? ShowDialog(object viewModel)
        {
            if (!_windowTypes.TryGetValue(viewModel.GetType(), out var windowType))
            {
                throw new InvalidOperationException("No window is registered for " + viewModel.GetType().FullName);
            }

            var window = (Window)Activator.CreateInstance(windowType);
            window.DataContext = viewModel;
            window.Owner = get_owner();
            return window.ShowDialog();
        }

        private static Window get_owner()
        {
            var mainWindow = Application.Current?.MainWindow;
            return mainWindow != null && mainWindow.IsVisible ? mainWindow : null;
        }
    }
}
