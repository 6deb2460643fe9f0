/*
 * System fault exception that hands its fault details and a true flag to its base.
 */
namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class LoginsDisabledException : SystemFaultException
	{
		public LoginsDisabledException(FaultInfo faultInfo) :
			base(faultInfo, true)
		{}
	}
}
