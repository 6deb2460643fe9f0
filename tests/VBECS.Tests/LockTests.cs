/*
 * Tests SharedMutex and SyncLockBase. A holder thread takes the named mutex and keeps it until
 * signalled. can_obtain probes from a fresh thread with a 100 ms timeout, so the probe never runs
 * on the thread that owns the mutex. TestAppLock records, from inside its obtain and release
 * hooks, whether the global sync token was free at that moment.
 */
using System;
using System.Threading;
using renrelio.vbecs.Lock;
using Xunit;

namespace VBECS.Tests
{
	public class LockTests
	{
		[Fact]
		public void AMutexHeldElsewhereTimesOutUntilItIsReleased()
		{
			// The Global\ prefix makes the name visible to every session, and the random suffix
			// keeps runs apart.
			var name = @"Global\renrelio.vbecs.Test" + Guid.NewGuid().ToString("N");
			var obtained = new ManualResetEventSlim();
			var release = new ManualResetEventSlim();
			var holder = new Thread(() =>
			{
				using (var mutex = new SharedMutex(name))
				{
					mutex.Obtain(1000);
					obtained.Set();
					release.Wait();
				}
			});
			holder.Start();
			// Waiting here means the holder surely owns the mutex before the first probe.
			obtained.Wait();

			Assert.False(can_obtain(name));

			release.Set();
			holder.Join();
			// Join ensures the holder has disposed the mutex before the second probe.
			Assert.True(can_obtain(name));
		}

		[Fact]
		public void AppLocksAreTakenAndReleasedUnderTheGlobalLock()
		{
			var appLock = new TestAppLock();
			// False means the global token was held while the obtain hook ran.
			Assert.False(appLock.GlobalLockFreeWhileObtaining);

			appLock.Dispose();
			Assert.False(appLock.GlobalLockFreeWhileReleasing);
			// Once disposed, the lock has released the global token as well.
			Assert.True(can_obtain(@"Global\renrelio.vbecs.GlobalAppLockSyncToken"));
		}

		/// <summary>
		/// Tries the mutex from another thread, as another user of it would
		/// </summary>
		private static bool can_obtain(string name)
		{
			var obtained = false;
			var other = new Thread(() =>
			{
				using (var mutex = new SharedMutex(name))
				{
					try
					{
						mutex.Obtain(100);
						// A TimeoutException skips this line, leaving the result false.
						obtained = true;
					}
					catch (TimeoutException)
					{
					}
				}
			});
			other.Start();
			other.Join();
			return obtained;
		}

		private class TestAppLock : SyncLockBase
		{
			public bool GlobalLockFreeWhileObtaining = true;
			public bool GlobalLockFreeWhileReleasing = true;

			protected override void ObtainAppSpecificGlobalLocks()
			{
				GlobalLockFreeWhileObtaining = can_obtain(GlobalMutexAccessSyncToken);
			}

			protected override void ReleaseAppSpecificGlobalLocks()
			{
				GlobalLockFreeWhileReleasing = can_obtain(GlobalMutexAccessSyncToken);
			}
		}
	}
}
