/*
 * Requires SelectedField to be non-empty and fails with the message passed to the constructor, so
 * each screen supplies its own wording for a missing selection.
 */
using FluentValidation;
using VBECS.ClientDomain.ViewModels;
using renrelio.vbecs.UI.Resources.Resources;
using VBECS.ClientDomain.Models;

namespace VBECS.ClientDomain.Validators
{
    public class ValidatableSelectSimpleFieldViewModelValidator : AbstractValidator <ValidatableSelectSimpleFieldViewModel>
    {
        public ValidatableSelectSimpleFieldViewModelValidator(string errorMessage)
        {
            RuleFor(x => x.SelectedField).Cascade(CascadeMode.StopOnFirstFailure).NotEmpty().WithMessage(errorMessage);
        }
    }
}
