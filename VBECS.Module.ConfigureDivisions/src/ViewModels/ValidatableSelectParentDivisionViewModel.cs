/*
 * A select field over parent-division entries that always starts with no selection. It always uses
 * the parent-division validator with the SelectParentDivision message. The remaining arguments
 * pass straight to the base select field.
 */
using System;
using System.Collections.Generic;
using VBECS.ClientDomain.ViewModels;
using VBECS.Module.ConfigureDivisions.Resources;
using VBECS.Module.ConfigureDivisions.Validators;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class ValidatableSelectParentDivisionViewModel : ValidatableSelectFieldViewModel<ParentDivisionField>
    {
        public ValidatableSelectParentDivisionViewModel(IList<ParentDivisionField> fields, Func<ParentDivisionField, bool> actionCommandExt, string title, string actionName, IAppSettingsPresenter appSettingsPresenter = null) : base(fields, null, actionCommandExt, title, actionName, new ValidatableSelectParentDivisionViewModelValidator(Messages.SelectParentDivision), appSettingsPresenter)
        {
        }
    }
}
