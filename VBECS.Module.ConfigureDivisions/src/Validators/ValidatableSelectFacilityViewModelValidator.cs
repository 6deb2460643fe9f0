/*
 * Rejects a facility selection view model whose SelectedField is empty, and reports the
 * SelectFDAFacility resource message.
 */
using FluentValidation;
using VBECS.Module.ConfigureDivisions.Resources;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Validators
{
    internal class ValidatableSelectFacilityViewModelValidator : AbstractValidator<ValidatableSelectFacilityViewModel>
    {
        public ValidatableSelectFacilityViewModelValidator()
        {
            // NotEmpty fails on null and on default or empty values, so a field with nothing
            // chosen raises the message.
            RuleFor(x => x.SelectedField)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(Messages.SelectFDAFacility);
        }
    }
}
