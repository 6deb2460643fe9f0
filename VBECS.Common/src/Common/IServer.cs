using System;
using System.Threading;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// A server the VBECS service host starts and stops
	/// </summary>
	public interface IServer
	{
		event EventHandler<ThreadExceptionEventArgs> FatalErrorOccured;

		void Start();

		void Stop();
	}
}
