/*
 * Security fault exception type that passes its fault details straight to its base class.
 */
namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class AlreadyLoggedOnException : SecurityFaultException
	{
		public AlreadyLoggedOnException(FaultInfo faultInfo) :
			base(faultInfo)
		{}
	}
}
