/*
 * Text specialization of ValidatableFieldViewModel with string data. Both constructors pass every
 * argument to the base unchanged.
 */
using System;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    public class ValidatableTextFieldViewModel : ValidatableFieldViewModel<string>
    {
        public ValidatableTextFieldViewModel(string data, string title, string actionName,
            Func<ValidatableFieldViewModel<string>, bool> actionCommand,
            Func<ValidatableFieldViewModel<string>, bool> confirmChange,
            IAppSettingsPresenter appSettingsPresenter, FluentValidation.IValidator validator) :
            base(data, title, actionName, actionCommand, confirmChange, appSettingsPresenter, validator)
        { }

        /// <summary>
        /// Takes a function that resolves the action name in place of a fixed name; the base
        /// decides how to use it.
        /// </summary>
        public ValidatableTextFieldViewModel(string data, string title, Func<string, string> actionNameResolver,
            Func<ValidatableFieldViewModel<string>, bool> actionCommand,
            Func<ValidatableFieldViewModel<string>, bool> confirmChange,
            IAppSettingsPresenter appSettingsPresenter, FluentValidation.IValidator validator) :
            base(data, title, actionNameResolver, actionCommand, confirmChange, appSettingsPresenter, validator)
        { }
    }
}
