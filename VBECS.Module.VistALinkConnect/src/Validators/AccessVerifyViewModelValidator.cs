/*
 * Validates the access and verify codes typed into AccessVerifyViewModel with FluentValidation.
 * Each code gets two independent rule chains: one requiring a value free of ';', '^' and ':', and
 * one requiring 6 to 1000 characters. Because the chains are independent, an empty code reports
 * both the required and the too-short message.
 */
using System;
using System.Text.RegularExpressions;
using FluentValidation;
using VBECS.Module.VistALinkConnect.Resources;
using VBECS.Module.VistALinkConnect.ViewModels;

namespace VBECS.Module.VistALinkConnect.Validators
{
    internal class AccessVerifyViewModelValidator : AbstractValidator<AccessVerifyViewModel>
    {
        private const Int32 minCodeLength = 6;

        public AccessVerifyViewModelValidator()
        {
            // StopOnFirstFailure keeps Must from running once NotEmpty fails, so
            // IsValidDisallowedChars never gets a null string, which Regex.IsMatch would reject
            // with an exception.
            RuleFor(x => x.Access)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(Messages.VistAAccessCodeIsRequired)
                .Must(IsValidDisallowedChars)
                .WithMessage(Messages.VistASecurityCodeDisallowedCharFoundInInputString);

            // Example: a 5-character code fails with the message formatted to show 6; a
            // 6-character code passes.
            RuleFor(x => x.Access)
                .Length(minCodeLength, 1000)
                .WithMessage(string.Format(Messages.VistASecurityCodeInputStringIsTooShort, minCodeLength));

            RuleFor(x => x.Verify)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(Messages.VistAVerifyCodeIsRequired)
                .Must(IsValidDisallowedChars)
                .WithMessage(Messages.VistASecurityCodeDisallowedCharFoundInInputString);

            RuleFor(x => x.Verify)
                .Length(minCodeLength, 1000)
                .WithMessage(string.Format(Messages.VistASecurityCodeInputStringIsTooShort, minCodeLength));
        }

        /// <summary>
        /// True only when none of the three characters appears, so "abc123" passes and "ab:c123"
        /// fails.
        /// </summary>
        private Boolean IsValidDisallowedChars(String accessVerify)
            => !Regex.IsMatch(accessVerify, @"[;^:]");
    }
}
