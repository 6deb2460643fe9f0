using System;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// A view Model for a field in VBECS.View contains a flag indicating the status of the associated action
    /// </summary>
    public class UpdateTextFieldViewModel : UpdateFieldViewModel<string> 
    {
        /// <summary>
        /// Create a view model with an action command
        /// </summary>
        /// <param name="data"></param>
        /// <param name="title"></param>
        /// <param name="actionName">The action name</param>
        /// <param name="actionCommand">The action</param>
        /// <param name="confirmChange">Can user make the change? If null, changes are allowed.</param>
        /// <param name="appSettingsPresenter"></param> 
        public UpdateTextFieldViewModel(string data, string title, string actionName, Func<UpdateFieldViewModel<string>, bool> actionCommand, Func<UpdateFieldViewModel<string>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
            : base(data, title, actionName, actionCommand, confirmChange, appSettingsPresenter)
        { }

        /// <summary>
        /// Create a view model with additional ActionName Resolver
        /// </summary>
        /// <param name="data"></param>
        /// <param name="title"></param>
        /// <param name="actionNameResolver">The Action name resolver</param>
        /// <param name="actionCommand">The action</param>
        /// <param name="confirmChange">Can user make the change? If null, changes are allowed.</param>
        /// <param name="appSettingsPresenter"></param>  
        public UpdateTextFieldViewModel(string data, string title, Func<string, string> actionNameResolver, Func<UpdateFieldViewModel<string>, bool> actionCommand, Func<UpdateFieldViewModel<string>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
            : base(data, title, actionNameResolver, actionCommand, confirmChange, appSettingsPresenter)
        { }
    }
}
