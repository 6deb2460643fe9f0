namespace VBECS.Service
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.ServiceProcess;
	using System.Threading;
	using renrelio.vbecs.Common;
	using Services.Common.AppServices;
	using Shared.AppServices;
	using GlobalContext = Services.Common.AppServices.GlobalContext;

	/// <summary>
	/// The service from windows service control
	/// </summary>
	public class WindowsService : ServiceBase
	{
		/// <summary>
		/// The logger instance
		/// </summary>
		private readonly ILogger _logger = LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The server instance
		/// </summary>
		private IServer _serverProcess;

		/// <summary>
		/// The container for service components
		/// </summary>
		private IContainer components;

		/// <summary>
		/// Initializes a new instance of the <see cref="WindowsService"/> class.
		/// </summary>
		public WindowsService()
		{
			// Reading the name builds the global context singleton on first use. That resolves
			// ServiceProperties and Server from DI, so a failed lookup surfaces from this
			// constructor.
			this.ServiceName = GlobalContext.Instance().ServiceProperties.Name;
		}

		/// <summary>
		/// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
		/// </summary>
		/// <param name="args">Data passed by the start command.</param>
		protected override void OnStart(string[] args)
		{
			// A held server means a start is already in progress, so return before the fatal error
			// handler is attached a second time.
			if (_serverProcess != null)
			{
				this._logger.Error(string.Format("{0}: Server is already started. Should never happen.", this.ServiceName));
				return;
			}

			// The context builds Server once, so every start gets back the same instance.
			_serverProcess = GlobalContext.Instance().Server;
			// Attach before Start so that a fault raised as soon as the server starts still
			// reaches the handler.
			_serverProcess.FatalErrorOccured += ServerOnFatalErrorOccured;

			this._logger.Debug(string.Format("{0}: Begin start server process", this.ServiceName));
			try
			{
				_serverProcess.Start();
			}
			catch (Exception exc)
			{
				this._logger.Error("Server start has failed", exc);
				// Rethrow so that the Service Control Manager sees the start as failed.
				throw;
			}
			this._logger.Debug(string.Format("{0}: Server process started successfully", this.ServiceName));
		}

		/// <summary>
		/// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
		/// </summary>
		protected override void OnStop()
		{
			if (_serverProcess == null)
			{
				this._logger.Error(string.Format("{0}: Server process is null. Should never happen.", this.ServiceName));
				return;
			}

			this._logger.Debug(string.Format("{0}: Begin stop server process", this.ServiceName));
			_serverProcess.Stop();
			// Clearing the reference lets a later OnStart pass its guard.
			_serverProcess = null;
			this._logger.Debug(string.Format("{0}: Server process stopped", this.ServiceName));
		}

		/// <summary>
		/// Servers the on fatal error occured.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="threadExceptionEventArgs">The thread exception event arguments.</param>
		private void ServerOnFatalErrorOccured(object sender, ThreadExceptionEventArgs threadExceptionEventArgs)
		{
			_logger.Error("Server process has failed", threadExceptionEventArgs.Exception);
			// ServiceBase.Stop runs OnStop, which stops the server and clears the reference.
			this.Stop();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.ServiceProcess.ServiceBase"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// components is set only by InitializeComponent, so it can be null here.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();

			//
			// WindowsService
			// 
			this.ServiceName = "WindowsService";
		}
		#endregion
	}
}
