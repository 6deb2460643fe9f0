using System;

namespace renrelio.vbecs.Common
{
	/// <summary>
	/// A write broke a unique constraint of the database; the message names the constraint
	/// </summary>
	public class UniqueDatabaseConstraintViolatedException : Exception
	{
		public UniqueDatabaseConstraintViolatedException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// The column the constraint is on, when the caller has worked it out
		/// </summary>
		public string ConflictingDbColumnName { get; set; }
	}
}
