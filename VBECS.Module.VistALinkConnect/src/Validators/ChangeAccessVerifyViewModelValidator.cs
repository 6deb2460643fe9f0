/*
 * Validates ChangeAccessVerifyViewModel when a user replaces a verify code. The current, new and
 * confirm fields must each be non-empty, free of ';', '^' and ':', and 6 to 1000 characters long,
 * checked in separate chains so several messages can appear at once. The new and confirm fields
 * are also each compared against the current code and against each other, so a reuse or mismatch
 * error shows on both fields.
 */
using System;
using System.Text.RegularExpressions;
using FluentValidation;
using VBECS.Module.VistALinkConnect.Resources;
using VBECS.Module.VistALinkConnect.ViewModels;

namespace VBECS.Module.VistALinkConnect.Validators
{
    internal class ChangeAccessVerifyViewModelValidator : AbstractValidator<ChangeAccessVerifyViewModel>
    {
        private const Int32 minCodeLength = 6;

        public ChangeAccessVerifyViewModelValidator()
        {
            // Cascade stops at the first failure, so the regex check is skipped for empty or null
            // input, which Regex.IsMatch cannot take when null.
            RuleFor(x => x.CurrentVerify)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(Messages.VistAVerifyCurrentCodeIsRequired)
                .Must(IsValidDisallowedChars)
                .WithMessage(Messages.VistASecurityCodeDisallowedCharFoundInInputString);

            RuleFor(x => x.CurrentVerify)
                .Length(minCodeLength, 1000)
                .WithMessage(string.Format(Messages.VistASecurityCodeInputStringIsTooShort, minCodeLength));

            RuleFor(x => x.NewVerify)
                .Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty()
                .WithMessage(Messages.VistANewVerifyCodeIsRequired)
                .Must(IsValidDisallowedChars)
                .WithMessage(Messages.VistASecurityCodeDisallowedCharFoundInInputString);

            RuleFor(x => x.NewVerify)
                .Length(minCodeLength, 1000)
                .WithMessage(string.Format(Messages.VistASecurityCodeInputStringIsTooShort, minCodeLength));

            // Rejects reuse: current "abc123" with new "abc123" fails here even if the confirm
            // field matches.
            RuleFor(x => x.NewVerify)
                .NotEqual(x => x.CurrentVerify)
                .WithMessage(Messages.NewVerifyCodeCantBeTheSameAsCurrentVerifyCode);

            // With new "xyz789" and confirm "xyz78" this rule fails, and the mirror rule on
            // ConfirmNewVerify below fails too, so both inputs show the mismatch.
            RuleFor(x => x.NewVerify)
                .Equal(x => x.ConfirmNewVerify)
                .WithMessage(Messages.NewVerifyCodeAndConfirmNewVerifyCodeDoNotMatch);

            RuleFor(x => x.ConfirmNewVerify)
                .Cascade(CascadeMode.StopOnFirstFailure)
            .NotEmpty()
                .WithMessage(Messages.VistAConfirmNewVerifyCodeIsRequired)
                .Must(IsValidDisallowedChars)
                .WithMessage(Messages.VistASecurityCodeDisallowedCharFoundInInputString);

            RuleFor(x => x.ConfirmNewVerify)
                .Length(minCodeLength, 1000)
                .WithMessage(string.Format(Messages.VistASecurityCodeInputStringIsTooShort, minCodeLength));

            // Repeats the reuse check on the confirm field so its own error appears there, not
            // only under NewVerify.
            RuleFor(x => x.ConfirmNewVerify)
                .NotEqual(x => x.CurrentVerify)
                .WithMessage(Messages.NewVerifyCodeCantBeTheSameAsCurrentVerifyCode);

            RuleFor(x => x.ConfirmNewVerify)
                .Equal(x => x.NewVerify)
                .WithMessage(Messages.NewVerifyCodeAndConfirmNewVerifyCodeDoNotMatch);
        }

        /// <summary>
        /// Same disallowed-character test as the access/verify validator: true only when no ';',
        /// '^' or ':' occurs.
        /// </summary>
        private Boolean IsValidDisallowedChars(String accessVerify) 
            =>  !Regex.IsMatch(accessVerify, @"[;^:]");
        
        /// <summary>
        /// Ordinal, case-sensitive comparison of the new and confirm fields, so "Abc123" and
        /// "abc123" are unequal.
        /// </summary>
        private Boolean IsEqual(ChangeAccessVerifyViewModel vm) 
            => vm.NewVerify == vm.ConfirmNewVerify;
        
    }
}
