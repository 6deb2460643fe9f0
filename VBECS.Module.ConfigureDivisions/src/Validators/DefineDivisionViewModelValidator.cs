/*
 * Validator for the define-division view model; it declares no rules, so every instance passes
 * validation.
 */
using FluentValidation;

using VBECS.Module.ConfigureDivisions.ViewModels;

namespace VBECS.Module.ConfigureDivisions.Validators
{
    internal class DefineDivisionViewModelValidator : AbstractValidator<DefineDivisionViewModel>
    {
        public DefineDivisionViewModelValidator() { }
    }
}
