/*
 * Validates the time zone update view model: SelectedField must not be empty, and if it is, the
 * SelectTimeZone message is shown.
 */
using FluentValidation;
using VBECS.Module.ConfigureDivisions.Resources;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Validators
{
    class ValidatableUpdateTimeZoneViewModelValidator : AbstractValidator<ValidatableUpdateTimeZoneViewModel>
    {
        public ValidatableUpdateTimeZoneViewModelValidator()
        {
            RuleFor(x => x.SelectedField).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty()
                .WithMessage(Messages.SelectTimeZone);
        }
    }
}
