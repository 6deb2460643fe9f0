/*
 * Fixes SelectFieldViewModel to StringField<object> items, giving a non-generic type; its
 * constructor passes every argument to the base unchanged.
 */
using System.Collections.Generic;
using VBECS.ClientDomain.Models;
using VBECS.ClientDomain.ViewModels;
using VBECS.Contract.Interfaces;

namespace VBECS.ClientDomain.ViewModels
{
    public class SelectSimpleFieldViewModel : SelectFieldViewModel<StringField<object>>
    {
        public SelectSimpleFieldViewModel(IList<StringField<object>> fields, StringField<object> selectedField,
            System.Func<StringField<object>, bool> actionCommandExt, string title, string actionName, IAppSettingsPresenter appSettingsPresenter = null) :
            base(fields, selectedField, actionCommandExt, title, actionName, appSettingsPresenter)
        { }
    }
}
