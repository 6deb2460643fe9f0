/*
 * A select field over facility entries that always uses the facility validator. All other
 * constructor arguments pass straight through to the base select field. DefineDivisionViewModel
 * builds it with no initial selection.
 */
using System;
using System.Collections.Generic;
using VBECS.ClientDomain.ViewModels;
using VBECS.Module.ConfigureDivisions.Validators;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.ConfigureDivisions.ViewModels
{
    public class ValidatableSelectFacilityViewModel : ValidatableSelectFieldViewModel<FacilityFieldViewModel>
    {
        public ValidatableSelectFacilityViewModel(IList<FacilityFieldViewModel> fields, FacilityFieldViewModel selectedField, Func<FacilityFieldViewModel, bool> actionCommandExt, string title, string actionName, IAppSettingsPresenter appSettingsPresenter = null) : base(fields, selectedField, actionCommandExt, title, actionName, new ValidatableSelectFacilityViewModelValidator(), appSettingsPresenter)
        {
        }
    }
}
