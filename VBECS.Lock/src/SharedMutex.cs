using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace renrelio.vbecs.Lock
{
	/// <summary>
	/// A way to have an inter-process Mutex/Lock independent of the application identity
	/// </summary>
	public class SharedMutex : IDisposable
	{
		private Mutex _mutex;
		private bool _hasHandle;
		private bool disposed;

		/// <summary>
		/// Obtains a lock
		/// </summary>
		/// <exception cref="TimeoutException"></exception>
		public void Obtain(int timeout)
		{
			try
			{
				// The timeout is in milliseconds: Timeout.Infinite (-1) waits forever and 0 only
				// tests. Passing false means no synchronization context is exited before the wait.
				_hasHandle = _mutex.WaitOne(timeout, false);
				if (!_hasHandle)
				{
					throw new TimeoutException("Timeout waiting for exclusive access");
				}
			}
			catch (AbandonedMutexException)
			{
				// A mutex whose owner ended without releasing it is still acquired by this thread,
				// so it counts as held.
				_hasHandle = true;
			}
		}

		/// <summary>
		/// Constructor requires a name
		/// </summary>
		/// <param name="name">Use a character escaping procedure on this name if district values are expected</param>
		public SharedMutex(string name)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			bool throwAway;
			// Opens the named mutex if it exists, otherwise creates it unowned. The access rules
			// apply only when this call creates it.
			_mutex = new Mutex(false, name, out throwAway, CreateAccessSecurityForEveryone());
		}

		public SharedMutex(string name, out bool created)
		{
			if (name == null)
				throw new ArgumentNullException(nameof(name));

			// created tells whether this call created the mutex or opened an existing one.
			_mutex = new Mutex(false, name, out created, CreateAccessSecurityForEveryone());
		}

		/// <summary>
		/// Creates the access security schema for a mutex that grants full permissions to everyone
		/// </summary>
		protected virtual MutexSecurity CreateAccessSecurityForEveryone()
		{
			// WorldSid is Everyone, so processes running under any identity can open and wait on
			// the mutex.
			var accessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
			var mutexSecurity = new MutexSecurity();
			mutexSecurity.AddAccessRule(accessRule);
			return mutexSecurity;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="SharedMutex" /> class.
		/// </summary>
		~SharedMutex()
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
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both
		/// managed and unmanaged resources; <c>false</c> to release
		/// only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// The mutex is released only on explicit Dispose. ReleaseMutex must run on the thread
			// that obtained it.
			lock (this)
			{
				if (!disposed)
				{
					if (disposing)
					{
						if (_hasHandle)
						{
							_mutex.ReleaseMutex();
						}
						if (_mutex != null)
						{
							_mutex.Close();
						}
						_mutex = null;
					}
					disposed = true;
				}
			}
		}
	}
}
