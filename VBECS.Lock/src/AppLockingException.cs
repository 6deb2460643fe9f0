using renrelio.vbecs.Common.StrRes;
using System;

namespace renrelio.vbecs.Lock
{
	/// <summary>
	/// A locking failure that keeps its string resource. The exception message is the resource's
	/// ResString.
	/// </summary>
	public class AppLockingException : LockingException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AppLockingException"/> class.
		/// </summary>
		public AppLockingException(StringResourceItem res_item) : this(res_item, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AppLockingException"/> class.
		/// </summary>
		/// <param name="inner">The inner.</param>
		public AppLockingException(StringResourceItem res_item, Exception inner)
			: base(res_item.ResString, inner)
		{
			// Item keeps the resource itself, not only its text.
			Item = res_item;
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <value>The item.</value>
		public StringResourceItem Item { get; }
	}
}
