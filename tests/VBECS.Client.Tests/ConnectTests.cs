/*
 * Drives NavigationBarPresenter directly, each test with its own EventAggregator. The first test
 * selects views by name and checks which button becomes active and what
 * NavigationButtonChangedEvent carried. It also checks that a view no button lists throws and that
 * a null view clears the selection. The second test publishes the VistALink login and
 * connection-lost events and checks each button's CanExecute after every step.
 */
using System;
using System.Linq;
using Prism.Events;
using VBECS.Contract.Events;
using VBECS.Contract.Models;
using VBECS.Module.Connect.Presenters;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The Connect module's navigation bar: selecting a view activates the one button that stands for it and announces it
	/// (the configuration section's header), home deactivates all buttons, and a view without a button is refused
	/// </summary>
	public class ConnectTests
	{
		[Fact]
		public void SelectingAViewActivatesItsButtonAndAViewWithoutButtonIsRefused()
		{
			var events = new EventAggregator();
			NavigationButton announced = null;
			// The handler keeps the last announced button, so the asserts after SelectButton can
			// read it.
			events.GetEvent<NavigationButtonChangedEvent>().Subscribe(payload => announced = payload.NavigationButton);
			var presenter = new NavigationBarPresenter(events);
			presenter.AddButton("About", "Information about the VBECS Administrator application", "HelpButtonImage", new[] { new Uri("HelpAbout", UriKind.RelativeOrAbsolute) }, false, false, true, 1);
			presenter.AddButton("Edit Divisions", "Edit blood bank division details", "EditDivisionsButtonImage",
				new[] { new Uri("ConfigureDivisionsView", UriKind.RelativeOrAbsolute), new Uri("ConfigureDivisionView", UriKind.RelativeOrAbsolute) }, false, true, true, 1);

			// ConfigureDivisionView is the second of the Edit Divisions button's two views, so a
			// button is found by any of its views, not only its first.
			presenter.SelectButton("ConfigureDivisionView");
			// Only the matching button becomes active; About, added first, stays inactive.
			Assert.Equal(new[] { false, true }, presenter.NavigationButtons.Select(button => button.IsActive));
			Assert.Equal("Edit Divisions", announced.Caption);
			Assert.Equal("VbecsAdmin.ConfigurationSectionRegion", announced.TargetRegionName);

			// No button lists ConfigureUsersView, so SelectButton refuses it with
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => presenter.SelectButton("ConfigureUsersView"));
			// A null view name is not refused; it deactivates every button.
			presenter.SelectButton(null);
			Assert.DoesNotContain(presenter.NavigationButtons, button => button.IsActive);
		}

		[Fact]
		public void AButtonThatNeedsVistAIsUsableOnlyWhileLoggedOnToVistA()
		{
			var events = new EventAggregator();
			var presenter = new NavigationBarPresenter(events);
			presenter.AddButton("About", "Information about the VBECS Administrator application", "HelpButtonImage", new[] { new Uri("HelpAbout", UriKind.RelativeOrAbsolute) }, false, false, true, 1);
			// Of the boolean arguments, only the second differs between the two buttons. Edit
			// Divisions starts not executable, so in these assertions that flag ties a button to a
			// VistA login.
			presenter.AddButton("Edit Divisions", "Edit blood bank division details", "EditDivisionsButtonImage", new[] { new Uri("ConfigureDivisionsView", UriKind.RelativeOrAbsolute) }, false, true, true, 2);
			Assert.Equal(new[] { true, false }, presenter.NavigationButtons.Select(button => button.CanExecute));

			// A login payload carrying null is enough to make the Edit Divisions button
			// executable.
			events.GetEvent<VistALinkLoginEvent>().Publish(new VistALinkLoginEventPayload(null));
			Assert.Equal(new[] { true, true }, presenter.NavigationButtons.Select(button => button.CanExecute));

			// Losing the connection makes it unusable again, while About stays usable throughout.
			events.GetEvent<VistALinkConnectionLostEvent>().Publish(new VistALinkConnectionLostEventPayload());
			Assert.Equal(new[] { true, false }, presenter.NavigationButtons.Select(button => button.CanExecute));
		}
	}
}
