namespace renrelio.vbecs.Common
{
	/// <summary>
	/// The databases a stored procedure can run against (connection string names in the app.config)
	/// </summary>
	public enum ConnectionType
	{
		VbecsSQLServerDB
	}
}
