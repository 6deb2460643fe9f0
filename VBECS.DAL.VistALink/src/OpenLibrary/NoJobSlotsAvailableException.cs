/*
 * System fault exception passing its fault details and true to the base.
 */
namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class NoJobSlotsAvailableException : SystemFaultException
	{
		public NoJobSlotsAvailableException(FaultInfo faultInfo) :
			base(faultInfo, true)
		{}
	}
}
