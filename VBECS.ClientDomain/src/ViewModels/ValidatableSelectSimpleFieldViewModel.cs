/*
 * Fixes ValidatableSelectFieldViewModel to StringField<object> items, giving a non-generic type;
 * its constructor passes the items, callback, texts and validator to the base unchanged.
 */
using FluentValidation;
using System.Collections.Generic;
using VBECS.ClientDomain.Models;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    public class ValidatableSelectSimpleFieldViewModel : ValidatableSelectFieldViewModel<StringField<object>>
    {
        public ValidatableSelectSimpleFieldViewModel(IList<StringField<object>> fields, StringField<object> selectedField, System.Func<StringField<object>, bool> 
                actionCommandExt, string title, string actionName, IValidator validator, IAppSettingsPresenter appSettingsPresenter = null)
            : base(fields, selectedField, actionCommandExt, title, actionName, validator, appSettingsPresenter)
        { }
    }
}
