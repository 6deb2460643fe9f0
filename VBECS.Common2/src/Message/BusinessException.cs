/*
 * Service-layer error type. Each exception carries one category from the enum, and the
 * message-plus-inner constructor falls back to Default.
 */
using System;

namespace VBECS.Common2.Message
{
	/// <summary>
	/// Categories of business errors. Default is the zero value, so an unset category reads as
	/// Default.
	/// </summary>
	public enum BusinessExceptionEnum
	{
		Default,
		Validation,
		Operational,
		Informational,
		AccessDenied,
		AuthenticationRequired,
		Authorization,
		BusinessRuleException,
		DataAccessException,
		DataError,
		DataMessage,
		DataMissingException,
		Error,
		Exception,
		GlobalDao,
		InvalidArgument,
		NotExpected,
		RecordAlreadyLockedException,
		Security,
		SystemError,
		TransmissionCorruption,
		Unknown
	}

	/// <summary>
	/// An error raised by the service layer; it is returned to the client in <see cref="Response.BusinessException"/>.
	/// </summary>
	public class BusinessException : Exception
	{
		public BusinessException(BusinessExceptionEnum type, String message)
			: base(message)
		{
			Type = type;
		}

		public BusinessException(BusinessExceptionEnum type, String message, Exception innerException)
			: base(message, innerException)
		{
			Type = type;
		}

		/// <summary>
		/// Chains to the typed constructor with BusinessExceptionEnum.Default, so Type is Default
		/// unless a category is given.
		/// </summary>
		public BusinessException(String message, Exception innerException)
			: this(BusinessExceptionEnum.Default, message, innerException)
		{
		}

		public BusinessExceptionEnum Type { get; }
	}
}
