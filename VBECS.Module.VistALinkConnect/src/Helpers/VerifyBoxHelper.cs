/*
 * Lets a PasswordBox's Password, which is not a dependency property, be bound through the attached
 * string BoundVerify. Setting BindVerify to true hooks PasswordChanged, so typing copies Password
 * into BoundVerify, and a change to BoundVerify from its source writes back into Password. The
 * private UpdatingVerify flag marks changes that started in the box, so they are not written back
 * to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VBECS.Module.VistALinkConnect.Helpers
{
	public static class VerifyBoxHelper
	{
		public static readonly DependencyProperty BoundVerify = DependencyProperty.RegisterAttached(
			nameof(BoundVerify),
			typeof(string),
			typeof(VerifyBoxHelper),
			new PropertyMetadata(string.Empty, OnBoundVerifyChanged));

		public static readonly DependencyProperty BindVerify = DependencyProperty.RegisterAttached("BindVerify", typeof(bool),
			typeof(VerifyBoxHelper), new PropertyMetadata(false, OnBindVerifyChanged));

		private static readonly DependencyProperty UpdatingVerify = DependencyProperty.RegisterAttached("UpdatingVerify", typeof(bool), typeof(VerifyBoxHelper), new PropertyMetadata(false));

		static void OnBoundVerifyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var passwordBox = (PasswordBox)d;
			if (d == null || !GetBindVerify(d))
			{
				return;
			}
			// The handler is detached while Password is set, so that assignment does not fire
			// PasswordChanged and loop back into BoundVerify.
			passwordBox.PasswordChanged -= HandleVerifyChanged;

			var newValue = (string)e.NewValue;

			// True only while HandleVerifyChanged is copying the box's own text, so that value is
			// not assigned back.
			if (!GetUpdatingVerify(passwordBox))
			{
				passwordBox.Password = newValue;
			}
			passwordBox.PasswordChanged += HandleVerifyChanged;
		}

		static void OnBindVerifyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
		{
			var passwordBox = (PasswordBox)dp;
			if (passwordBox == null)
			{
				return;
			}

			var oldValue = (bool)e.OldValue;
			var newValue = (bool)e.NewValue;

			// Removing the old handler before adding a new one keeps at most one subscription per
			// box.
			if (oldValue)
			{
				passwordBox.PasswordChanged -= HandleVerifyChanged;
			}

			if (newValue)
			{
				passwordBox.PasswordChanged += HandleVerifyChanged;
			}
		}

		static void HandleVerifyChanged(object sender, RoutedEventArgs e)
		{
			var passwordBox = (PasswordBox)sender;
			SetUpdatingVerify(passwordBox, true);
			SetBoundVerify(passwordBox, passwordBox.Password);
			SetUpdatingVerify(passwordBox, false);
		}

		public static void SetBindVerify(DependencyObject dp, bool value)
		{
			dp.SetValue(BindVerify, value);
		}

		public static bool GetBindVerify(DependencyObject dp)
		{
			return (bool)dp.GetValue(BindVerify);
		}

		public static string GetBoundVerify(DependencyObject dp)
		{
			return (string)dp.GetValue(BoundVerify);
		}

		public static void SetBoundVerify(DependencyObject dp, string value)
		{
			dp.SetValue(BoundVerify, value);
		}

		private static bool GetUpdatingVerify(DependencyObject dp)
		{
			return (bool)dp.GetValue(UpdatingVerify);
		}

		private static void SetUpdatingVerify(DependencyObject dp, bool value)
		{
			dp.SetValue(UpdatingVerify, value);
		}
	}
}
