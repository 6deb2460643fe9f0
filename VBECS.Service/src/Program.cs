namespace VBECS.Service
{
	using System;
	using System.Configuration;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.ServiceProcess;
	using System.Threading;
	using log4net.Config;
	using Services.Common.AppServices;
	using Shared.AppServices;
	using GlobalContext = Services.Common.AppServices.GlobalContext;
	using Shared.DependencyInjection;
	using Spring.Context.Support;

	/// <summary>
	/// The program main
	/// </summary>
	internal static class Program
	{
		#region Members
		/// <summary>
		/// Gets an instance of the logger
		/// </summary>
		private static ILogger _logger;

		/// <summary>
		/// Gets the application new line char
		/// </summary>
		public static readonly string Nl = Environment.NewLine;

		/// <summary>
		/// Gets or sets the service assembly version.
		/// </summary>
		/// <value>
		/// The service assembly version.
		/// </value>
		public static string ServiceAssemblyVersion = "NA";

		/// <summary>
		/// Gets or sets the service copyright.
		/// </summary>
		/// <value>
		/// The service copyright.
		/// </value>
		public static string ServiceCopyright = "NA";

		/// <summary>
		/// Gets the service version.
		/// </summary>
		/// <value>
		/// The service version.
		/// </value>
		public static readonly string ServiceVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

		/// <summary>
		/// Initialises the dependencies.
		/// </summary>
		private static void initialise_dependencies()
		{
			// These properties must be set before log4net is configured so that its config can use
			// them. The dated name appends "_MM-dd-yyyy".
			log4net.GlobalContext.Properties["LogName"] = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
			log4net.GlobalContext.Properties["LogNameDated"] = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + DateTime.Now.ToString("_MM-dd-yyyy");
			var configFileName = ConfigurationManager.AppSettings.Get("log4net.Config");
			// Config files are found next to the assembly, not in the working directory, which
			// differs when running as a service. The directory falls back to ".".
			var fileInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location) ?? ".", configFileName));
			// The logging config is reloaded whenever the file changes.
			XmlConfigurator.ConfigureAndWatch(fileInfo);

			var springConfigFileCommonName = "file://" + Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location) ?? ".", ConfigurationManager.AppSettings.Get("SpringConfigFileCommon"));
			var springConfigFileName = "file://" + Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location) ?? ".", ConfigurationManager.AppSettings.Get("SpringConfigFile"));

			DiContext.AppContext = new XmlApplicationContext(new[] { springConfigFileCommonName, springConfigFileName });
			// _logger stays null until here, so nothing before this call in Main may log.
			_logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		/// <param name="args">The args.</param>
		/// <returns>Exit Code</returns>
		public static int Main(string[] args)
		{
			// fill assembly version variable
			var version = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true).Cast<AssemblyFileVersionAttribute>().FirstOrDefault();
			// Without the attribute, the "NA" default is kept.
			if (version != null)
			{
				ServiceAssemblyVersion = version.Version;
			}

			// fill assembly copyright variable
			var copy = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), true).Cast<AssemblyCopyrightAttribute>().FirstOrDefault();
			if (copy != null)
			{
				ServiceCopyright = copy.Copyright;
			}

			// initialise loggers
			initialise_dependencies();


			// check whether the client wants to run in console mode or as a service
			if (Environment.UserInteractive)
			{
				_logger.Debug("User interactive mode");
				Console.WriteLine(Nl + GlobalContext.Instance().ServiceProperties.Name + " "
					+ ((ServiceVersion == ServiceAssemblyVersion) ? ServiceVersion : (ServiceVersion + " [" + ServiceAssemblyVersion + "]"))
					+ Nl + ServiceCopyright);

				// Without arguments, tell the user what is going on and give them
				// a chance to change their mind before the service gets installed.
				if (args != null && args.Length == 0)
				{
					// Add check whether service has been installed. If it's installed, then display massage.
					var serviceController = new ServiceController(GlobalContext.Instance().ServiceProperties.Name, ".");
					// Reading Status throws when no such service exists. Any exception here is
					// taken as "not installed" and leads to the install prompt.
					try
					{
						var status = serviceController.Status.ToString();
						Console.WriteLine(Nl + Nl + string
							.Format("Service [{0}] is already installed. Exit.", GlobalContext.Instance().ServiceProperties.Name));
						_logger.Info(string
							.Format("Service [{0}] is already installed. Exit.", GlobalContext.Instance().ServiceProperties.Name));
						return 0;
					}
					catch
					{
						Console.WriteLine(Environment.NewLine + Environment.NewLine + "Install this service? Enter 'y' to confirm.");

						// Get reply.
						var reply = Console.ReadLine();
						// Only a lower-case "y" on its own confirms.
						if (reply == "y")
						{
							args = new[] { "-i" };
						}
						else
						{
							// Any reply other than 'y' skips the installation.
							_logger.Debug(string.Format("User entered [{0}]. Exit.", reply));
							Console.WriteLine("Skip installation and exit");
							return 0;
						}
					}
					finally
					{
						serviceController.Dispose();
					}
				}

				// if one parameter is passed
				if (args != null && args.Length >= 1)
				{
					// Only the first argument picks the action. Any other value falls through to
					// the usage text and exit code 0.
					switch (args[0].ToLower())
					{
						case "-i":
						case "/i":

							// Self install
							return SelfInstaller.InstallMe(Assembly.GetExecutingAssembly().Location, args) ? 0 : -1;
						case "-u":
						case "/u":

							// Self uninstall
							return SelfInstaller.UninstallMe(Assembly.GetExecutingAssembly().Location) ? 0 : -1;
						case "-c":
						case "/c":

							// Starts Server in console
							return LaunchConsole();
					}
				}

				// If no match - print how to use this application
				Console.WriteLine(Nl + Nl
					+ "Usage: " + Path.GetFileName(Assembly.GetExecutingAssembly().Location) + " [/i | /u | /c]" + Nl + Nl
					+ "Where:" + Nl + "\t/i - install service." + Nl + "\t/u - uninstall service." + Nl + "\t/c - run in console.");
			}
			else
			{
				// we are in service mode
				_logger.Debug("Service mode");
				// Blocks until the service stops.
				ServiceBase.Run(new ServiceBase[] { new WindowsService() });
			}


			return 0;
		}

		/// <summary>
		/// Launches the server in console.
		/// </summary>
		/// <returns>Exit Code</returns>
		public static int LaunchConsole()
		{
			Console.WriteLine(Nl + Nl + "Starting... Press 'Q' or 'Esc' to exit");

			try
			{
				var server = GlobalContext.Instance().Server;
				server.FatalErrorOccured += ServerOnFatalErrorOccured;

				try
				{
					server.Start();

					// Keep Running the App till Q or ESC Key has been pressed
					ConsoleKey consoleKey;
					do
					{
						// ReadKey blocks until a key is pressed. Keys other than Q and Esc are
						// ignored.
						Thread.Sleep(100);
						consoleKey = Console.ReadKey(true).Key;
					}
					while (consoleKey != ConsoleKey.Q && consoleKey != ConsoleKey.Escape);

					_logger.Debug(Nl + "Key was pressed. Start exiting..." + Nl);
				}
				finally
				{
					// Stop runs on every exit path, including when Start throws.
					server.Stop();
				}

				return 0;
			}
			catch (Exception exc)
			{
				_logger.Error("LaunchConsole has failed", exc);
				Console.WriteLine(" --- ERROR --- " + Nl + "Check log file for more information");
				return -1;
			}
		}

		/// <summary>
		/// Servers the on fatal error occured.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="threadExceptionEventArgs">The thread exception event arguments.</param>
		private static void ServerOnFatalErrorOccured(object sender, ThreadExceptionEventArgs threadExceptionEventArgs)
		{
			_logger.Error("Server process has failed", threadExceptionEventArgs.Exception);
			Console.WriteLine(" --- ERROR --- " + Nl + "Check log file for more information");
			// Ends the process at once with exit code -1. The key loop and its Stop call are not
			// reached.
			Environment.Exit(-1);
		}
		#endregion
	}
}
