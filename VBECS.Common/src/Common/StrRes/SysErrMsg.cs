/*
 * Builds the texts of system error messages for a timed-out global lock and for database and
 * system failures, each as a string resource item.
 */
namespace renrelio.vbecs.Common.StrRes
{
	/// <summary>
	/// System error messages
	/// </summary>
	public static class SysErrMsg
	{
		public static class Common
		{
			public static StringResourceItem TimedOutWhileWaitingForGlobalSyncLock()
			{
				return new StringResourceItem("Timed out while waiting for the global synchronization lock.");
			}

			/// <summary>
			/// For the arguments "GetOrderedTest" and "timeout" the text reads "A database error
			/// occurred in GetOrderedTest: timeout".
			/// </summary>
			public static StringResourceItem DataRetrieveError(string methodName, string message, System.Exception exception)
			{
				return new StringResourceItem("A database error occurred in " + methodName + ": " + message);
			}

			public static StringResourceItem SystemRetrieveError(string methodName, string message, System.Exception exception)
			{
				return new StringResourceItem("A system error occurred in " + methodName + ": " + message);
			}
		}
	}
}
