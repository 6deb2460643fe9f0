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

		/// <summary>
		/// Returns the integer of a database value; 0 for DBNull
		/// </summary>
		public static int ToInt32(object value)
		{
			return is_null(value) ? 0 : Convert.ToInt32(value);
		}

		/// <summary>
		/// Returns the byte of a database value; 0 for DBNull
		/// </summary>
		public static byte ToByte(object value)
		{
			return is_null(value) ? (byte)0 : Convert.ToByte(value);
		}

		/// <summary>
		/// Returns the guid of a database value; Guid.Empty for DBNull
		/// </summary>
		public static Guid ToGuid(object value)
		{
			return is_null(value) ? Guid.Empty : (Guid)value;
		}

		/// <summary>
		/// Returns the first character of a database value; '\0' for DBNull or an empty string
		/// </summary>
		public static char ToChar(object value)
		{
			var text = ToString(value);
			return string.IsNullOrEmpty(text) ? '\0' : text[0];
		}

		/// <summary>
		/// Returns the characters of a database value; null for DBNull
		/// </summary>
		public static char[] ToCharArray(object value)
		{
			return ToString(value)?.ToCharArray();
		}

		/// <summary>
		/// Returns the boolean of a database value; the default for DBNull
		/// </summary>
		public static bool ToBool(object value, bool defaultValue)
		{
			return is_null(value) ? defaultValue : Convert.ToBoolean(value);
		}

		/// <summary>
		/// Returns the row version of a database value; null for DBNull
		/// </summary>
		public static byte[] ToRowversion(object value)
		{
			return is_null(value) ? null : (byte[])value;
		}

		/// <summary>
		/// Returns the database value of an object: DBNull for null
		/// </summary>
		public static object From(object value)
		{
			return value ?? DBNull.Value;
		}

		private static bool is_null(object value)
		{
			return value == null || value == DBNull.Value;
		}
	}
}
