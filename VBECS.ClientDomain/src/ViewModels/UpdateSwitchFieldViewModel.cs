using System;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    /// <summary>
    /// A view Model for a field in VBECS.View contains a flag indicating the status of the associated action
    /// </summary>
    public class UpdateSwitchFieldViewModel : UpdateBooleanFieldViewModel 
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
        public UpdateSwitchFieldViewModel(bool data, string title, string actionName, Func<UpdateFieldViewModel<bool>, bool> actionCommand, Func<UpdateFieldViewModel<bool>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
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
        public UpdateSwitchFieldViewModel(bool data, string title, Func<bool, string> actionNameResolver, Func<UpdateFieldViewModel<bool>, bool> actionCommand, Func<UpdateFieldViewModel<bool>, bool> confirmChange, IAppSettingsPresenter appSettingsPresenter)
            : base(data, title, actionNameResolver, actionCommand, confirmChange, appSettingsPresenter)
        { }


        /// <summary>
        /// Overrides the base so exclusivity tracks every change. The switch stays exclusive while
        /// dirty or while Data is false, whatever the presenter says.
        /// </summary>
        protected override void do_on_property_changed(string propertyName = null)
        {
            // Returning on these keeps the IsExclusive assignment below from re-entering this
            // handler.
            if (propertyName == "IsExclusive" || propertyName == "IsBusy") return;

            // Keep other ViewModels from calling commands if something is IsDirty
            IsExclusive = IsDirty || !Data;
        }
        public override void Reset()
        {
            base.Reset();
            // Cleared after base.Reset so it ends false even if changes raised during the reset
            // set it again, for example with Data false.
            IsExclusive = false;
        }
    }
}
