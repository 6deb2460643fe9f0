namespace VBECS.Service
{
	using System.ComponentModel;
	using System.Configuration.Install;
	using System.ServiceProcess;
	using Services.Common.AppServices;

	/// <summary>
	/// Windows service installer class
	/// </summary>
	[RunInstaller(true)]
	public class WindowsServiceInstaller : Installer
	{
		/// <summary>
		/// Gets an instance of the win service installer
		/// </summary>
		private readonly ServiceProcessInstaller _processInstaller = new ServiceProcessInstaller();

		/// <summary>
		/// Gets an instance of the service installer
		/// </summary>
		private readonly ServiceInstaller _serviceInstaller = new ServiceInstaller();

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowsServiceInstaller"/> class.
		/// </summary>
		/// <exception cref="System.ArgumentException">Both user and pass parameters need to be specified in configuration file</exception>
		public WindowsServiceInstaller()
		{
			// Configuration is read when the install tool constructs this class.
			var serviceProperties = GlobalContext.Instance().ServiceProperties;

			var userName = GlobalContext.Instance().ServiceProperties.AccountName;
			var pValue = GlobalContext.Instance().ServiceProperties.AccountPValue;
			// Name and password must be configured together; either one alone throws, so the
			// installer cannot be created with half a credential.
			if ((userName != null && pValue == null) || (userName == null && pValue != null))
			{
				throw new System.ArgumentException("Both user and pass parameters need to be specified in configuration file.");
			}

			// With credentials the service runs under that user account; with neither it runs as
			// LocalSystem.
			if (userName != null)
			{
				_processInstaller.Account = ServiceAccount.User;
				_processInstaller.Username = userName;
				_processInstaller.Password = pValue;
			}
			else
			{
				_processInstaller.Account = ServiceAccount.LocalSystem;
			}

			// Sets properties:
			// Sets the service name.
			_serviceInstaller.ServiceName = serviceProperties.Name;

			// Sets the description
			_serviceInstaller.Description = serviceProperties.Description;

			// Service name to be displayed in services. Same as service name
			_serviceInstaller.DisplayName = _serviceInstaller.ServiceName;

			// Service will start automatically.
			_serviceInstaller.StartType = ServiceStartMode.Automatic;

			// Add installers to collection. Order doesn't matter here. 
			Installer[] installers = { _processInstaller, _serviceInstaller };
			// RunInstaller(true) lets the install helper find this class and run both installers
			// added here.
			Installers.AddRange(installers);
		}
	}
}
