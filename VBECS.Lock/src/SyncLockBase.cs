using renrelio.vbecs.ExceptionManagement;
using System;

namespace renrelio.vbecs.Lock
{
	/// <summary>
	/// Class to handle VBECS web and exe synchronization (exclusivity)
	/// </summary>
	public abstract class SyncLockBase : IDisposable
	{
		/// <summary>
		/// Wait for the global guard mutex: 10000 ms = 10 s, then BaseApplicationException.
		/// </summary>
		private const int GlobalSyncLockWaitTimeoutMs = 10000;

		/// <summary>
		/// SyncLockBase in this assembly (VBECS.Lock) governs the locking promises made by derived classes (AppLock, etc).
		/// These locking promises should protect any shared app-level resources manipulated by derived classes.
		/// The base class manages the obtaining and cleanup of app-specific locks while holding the shared global mutex named by this token.
		/// </summary>
		protected const string GlobalMutexAccessSyncToken = @"Global\renrelio.vbecs.GlobalAppLockSyncToken";
		protected const string GlobalTestVbecsSyncToken = @"Global\renrelio.vbecs.GlobalTestVbecsSyncToken";
		protected const string GlobalProdVbecsSyncToken = @"Global\renrelio.vbecs.GlobalProdVbecsSyncToken";
		protected const string GlobalAdminTestSingleUserModeSyncToken = @"Global\renrelio.vbecs.GlobalAdminTestSingleUserModeSyncToken";
		protected const string GlobalAdminProdSingleUserModeSyncToken = @"Global\renrelio.vbecs.GlobalAdminProdSingleUserModeSyncToken";

		/// <summary>
		/// obtain lock
		/// </summary>
		protected abstract void ObtainAppSpecificGlobalLocks();

		/// <summary>
		/// cleanup
		/// </summary>
		protected abstract void ReleaseAppSpecificGlobalLocks();

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncLockBase"/> class.
		/// </summary>
		protected SyncLockBase()
		{
			// Init runs from the base constructor before any lock is taken. Derived constructor
			// bodies have not run yet.
			Init();

			// App-specific locks are taken while the global guard is held. The guard is released
			// right after, and the app-specific locks stay held until Dispose.
			using (var GlobalLock = obtainGlobalLock())
			{
				ObtainAppSpecificGlobalLocks();
			}
		}

		protected virtual void Init() { }

		/// <summary>
		/// Obtains the shared global lock that guards the app-specific locks
		/// </summary>
		/// <exception cref="renrelio.vbecs.ExceptionManagement.BaseApplicationException"></exception>
		private SharedMutex obtainGlobalLock()
		{
			var globalLock = new SharedMutex(GlobalMutexAccessSyncToken);

			try
			{
				globalLock.Obtain(GlobalSyncLockWaitTimeoutMs);
			}
			catch (TimeoutException e)
			{
				// The mutex that timed out holds no handle, so disposing it only closes it.
				globalLock.Dispose();
				throw new BaseApplicationException(Common.StrRes.SysErrMsg.Common.TimedOutWhileWaitingForGlobalSyncLock().ResString, e);
			}

			return globalLock;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="SyncLockBase" /> class.
		/// </summary>
		~SyncLockBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing,
		/// releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Disposes of this instance
		/// </summary>
		private void Dispose(bool disposing)
		{
			lock (this)
			{
				if (disposing)
				{
					// Release takes the same guard as obtain, so processes never interleave
					// obtaining and releasing app-specific locks. This wait can also throw after
					// 10 s.
					using (obtainGlobalLock()) // obtain shared lock to release the app-specific locks
					{
						ReleaseAppSpecificGlobalLocks();
					}
				}
			}
		}
	}
}
