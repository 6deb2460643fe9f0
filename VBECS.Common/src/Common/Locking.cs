namespace renrelio.vbecs.Common
{
	/// <summary>
	/// The functions that lock records (LockFunctionId)
	/// </summary>
	public enum LockFunctions
	{
		CommitMessagePreferences = 1
	}

	/// <summary>
	/// Whether locking a record met another lock (LockConflictIndicator)
	/// </summary>
	public enum LockConflictType
	{
		None = 0,
		Conflict = 1
	}
}
