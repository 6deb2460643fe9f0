using System.Data;

namespace renrelio.vbecs.Common.Extensions
{
	/// <summary>
	/// Reading the columns of a row
	/// </summary>
	public static class DataRowExtensions
	{
		/// <summary>
		/// The value of the column, or the default when the row has no such column or its value is null
		/// </summary>
		public static T GetColumnValue<T>(this DataRow row, string column, T defaultValue)
		{
			return row.Table.Columns.Contains(column) && !row.IsNull(column) ? (T)row[column] : defaultValue;
		}
	}
}
