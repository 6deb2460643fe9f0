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
		}
	}
}
