namespace VBECS.Service
{
	using System;
	using System.Configuration.Install;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using Shared.AppServices;

	/// <summary>
	/// Install or uninstall itself (the assembly) as a service
	/// </summary>
	public class SelfInstaller
	{
		private static readonly ILogger Logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Installs the service Or itself (if 'assemblyLocation' is the service)
		/// </summary>
		/// <param name="assemblyLocation">The assembly location.</param>
		/// <param name="args">The arguments</param>
		/// <returns>True if succeeded; otherwise false</returns>
		public static bool InstallMe(string assemblyLocation, string[] args)
		{
			// Failures are logged and returned as false, never thrown to the caller.
			try
			{
				// Null args are treated as empty here and below; a null element makes this line
				// throw, which is reported as a failed install.
				Logger.Debug("Start installing assembly: " + assemblyLocation + Environment.NewLine + "Arguments: " + string.Join(",", (args ?? new string[0]).Select(p => p.ToString(CultureInfo.InvariantCulture)).ToArray()));
				// Union appends the assembly path last and drops duplicate arguments; if the path
				// already appears in args, that earlier position is kept.
				ManagedInstallerClass.InstallHelper((args ?? new string[0]).Union(new[] { assemblyLocation }).ToArray());
				Logger.Debug("Assembly installed");
			}
			catch (Exception exception)
			{
				Logger.Error("Service installation failed. Exception: " + exception);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uninstalls the service Or itself (if 'assemblyLocation' is the service)
		/// </summary>
		/// <param name="assemblyLocation">The assembly location.</param>
		/// <returns>
		/// True if succeeded; otherwise false
		/// </returns>
		public static bool UninstallMe(string assemblyLocation)
		{
			try
			{
				Logger.Debug("Start uninstalling assembly: " + assemblyLocation);
				ManagedInstallerClass.InstallHelper(new string[] { "/u", assemblyLocation });
				Logger.Debug("Assembly uninstalled");
			}
			catch (Exception exception)
			{
				Logger.Error("Service un-installation failed. Exception: " + exception);
				return false;
			}

			return true;
		}
	}
}
