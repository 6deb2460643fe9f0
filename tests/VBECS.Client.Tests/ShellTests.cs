using System;
using System.Collections.Generic;
using Prism.Events;
using VBECS.Admin;
using VBECS.Contract.Models.ToastMessage;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The shell's toasts: an action button runs its action with its toast, and the close button hides a toast that hides
	/// on close and removes the others
	/// </summary>
	public class ShellTests
	{
		[Fact]
		public void AToastActionRunsWithItsToastAndClosingHidesOrRemovesTheToast()
		{
			var presenter = new ToastMessagePresenter(new EventAggregator());
			ToastMessageBase actedOn = null;
			var warning = new WarningToastMessage(Guid.NewGuid(), "Warning", "No supervisor", null, true)
			{
				Actions = new List<ToastMessageAction> { new ToastMessageAction("Edit Users", toast => actedOn = toast) }
			};
			var error = new ErrorToastMessage(Guid.NewGuid(), "Error", "Failed");
			presenter.AddMessage(warning, false);
			presenter.AddMessage(error, false);

			// The action's delegate receives the toast that it was run for, and it records that
			// toast in actedOn.
			presenter.RunAction(warning, warning.Actions[0]);
			Assert.Same(warning, actedOn);

			// The warning was built with a last argument of true. After both closes it stays in
			// the list, hidden, while the error is removed. So the list ends with the warning
			// alone.
			presenter.Close(warning);
			presenter.Close(error);
			Assert.Equal(new ToastMessageBase[] { warning }, presenter.ToastMessageList);
			Assert.True(warning.IsHidden);
		}
	}
}
