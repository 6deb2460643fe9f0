/*
 * Requires a parent-division selection view model to have a non-empty SelectedField, and reports
 * the error message passed to the constructor, so each screen that builds it chooses its own
 * wording.
 */
using FluentValidation;
using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Validators
{
    internal class ValidatableSelectParentDivisionViewModelValidator : AbstractValidator<ValidatableSelectParentDivisionViewModel>
    {
        public ValidatableSelectParentDivisionViewModelValidator(string errorMessage)
        {
            RuleFor(x => x.SelectedField)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(errorMessage);
        }
    }
}
