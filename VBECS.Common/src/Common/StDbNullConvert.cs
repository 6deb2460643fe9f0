using System;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// Converts database values, DBNull included
	/// </summary>
	public static class StDbNullConvert
	{
		/// <summary>
		/// Returns the string of a database value; null for DBNull
		/// </summary>
		public static string ToString(object value)
		{
			return value == null || value == DBNull.Value ? null : value.ToString();
		}
	}
}
