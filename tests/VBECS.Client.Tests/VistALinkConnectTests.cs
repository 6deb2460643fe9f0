using System.Linq;
using VBECS.Module.VistALinkConnect.Resources;
using VBECS.Module.VistALinkConnect.Validators;
using VBECS.Module.VistALinkConnect.ViewModels;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The VistALink Connect module's log-on dialogs: access and verify codes of at least six characters without ; ^ or :,
	/// and a new verify code that differs from the current one and is confirmed; the texts come from the module's resources
	/// </summary>
	public class VistALinkConnectTests
	{
		[Fact]
		public void AccessAndVerifyCodesAreLongEnoughAndWithoutDisallowedCharacters()
		{
			var validator = new AccessVerifyViewModelValidator();

			// "ACC:ESS" holds a colon and "VER" has three characters, under six. The errors come
			// in this order: first the access code's filter error, then the verify code's length
			// error.
			var refused = validator.Validate(new AccessVerifyViewModel { Access = "ACC:ESS", Verify = "VER" });
			Assert.Equal(new[] { "Error encountered while filtering input string for any disallowed characters.", Messages.VistASecurityCodeInputStringIsTooShort },
				refused.Errors.Select(error => error.ErrorMessage));
			// These codes are seven and eight characters long, and the '!' in the verify code is
			// accepted.
			Assert.True(validator.Validate(new AccessVerifyViewModel { Access = "ACCESS1", Verify = "VERIFY1!" }).IsValid);
		}

		[Fact]
		public void TheNewVerifyCodeDiffersFromTheCurrentOneAndIsConfirmed()
		{
			var validator = new ChangeAccessVerifyViewModelValidator();

			// A new code equal to the current one gives one error. Its mismatch with the
			// confirmation is reported twice, so the expected list holds that message two times.
			var refused = validator.Validate(new ChangeAccessVerifyViewModel { CurrentVerify = "VERIFY1!", NewVerify = "VERIFY1!", ConfirmNewVerify = "VERIFY2!" });
			Assert.Equal(new[] { Messages.NewVerifyCodeCantBeTheSameAsCurrentVerifyCode, Messages.NewVerifyCodeAndConfirmNewVerifyCodeDoNotMatch, Messages.NewVerifyCodeAndConfirmNewVerifyCodeDoNotMatch },
				refused.Errors.Select(error => error.ErrorMessage));
			Assert.True(validator.Validate(new ChangeAccessVerifyViewModel { CurrentVerify = "VERIFY1!", NewVerify = "VERIFY2!", ConfirmNewVerify = "VERIFY2!" }).IsValid);
		}
	}
}
