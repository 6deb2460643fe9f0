/*
 * Requires a simple select-field view model to have a non-empty SelectedField, and reports a
 * message given by the caller, so one validator class can serve several fields with different
 * prompts.
 */
using FluentValidation;
using VBECS.ClientDomain.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Validators
{
    internal class ValidatableSelectFieldViewModelValidator : AbstractValidator<ValidatableSelectSimpleFieldViewModel>
    {
        public ValidatableSelectFieldViewModelValidator(string errorMessage)
        {
            RuleFor(x => x.SelectedField)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(errorMessage);
        }
    }
}
