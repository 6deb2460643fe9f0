using System;
using System.Threading;
using System.Threading.Tasks;
using VBECS.Common2.ClientContext;
using VBECS.Contract.Interfaces;

namespace VBECS.Module.VistALinkConnect.Context
{
	/// <summary>
	/// Holds an SSO token that, 30 seconds after creation, asks the manager to renew it and then
	/// marks itself expired. Disposing before then cancels that.
	/// </summary>
	internal class SSOAuthenticationToken : IAuthenticationToken, IDisposable
	{
		private readonly CancellationTokenSource _cancelationToken;
		private readonly IVistAUserIdentityManager _manager;
		public string Token { get; }
		public bool Expired { get; private set; }

		public SSOAuthenticationToken(string token, IVistAUserIdentityManager manager)
		{
			Token = token;
			_manager = manager;
			_cancelationToken = new CancellationTokenSource();

			// 30 seconds to renew SSO token for web service calles
			Task.Delay(30000, _cancelationToken.Token).ContinueWith(t => on_expired(), TaskContinuationOptions.NotOnCanceled);
		}

		/// <summary>
		/// Runs at most once, as a continuation after the delay completes without cancellation.
		/// RenewToken is called before Expired is set, so a caller that sees Expired true knows
		/// renewal was already requested.
		/// </summary>
		protected virtual void on_expired()
		{
			_manager.RenewToken(Token);
			Expired = true;
		}

		#region IDisposable Support

		~SSOAuthenticationToken()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing).
			Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			lock (this)
			{
				if (!disposing)
				{
					// do not call Dispose() from a finalizer
					return;
				}
				// Cancelling before disposing stops a pending delay, so on_expired is skipped if
				// 30 seconds have not yet passed.
				_cancelationToken.Cancel();
				_cancelationToken.Dispose();
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing).
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion IDisposable Support
	}
}
