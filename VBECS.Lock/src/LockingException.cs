using System;

namespace renrelio.vbecs.Lock
{
	/// <summary>
	/// Base of this assembly's lock failures. Catching LockingException also catches
	/// AppLockingException.
	/// </summary>
	public class LockingException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LockingException"/> class.
		/// </summary>
		public LockingException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public LockingException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LockingException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="inner">The inner.</param>
		public LockingException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
