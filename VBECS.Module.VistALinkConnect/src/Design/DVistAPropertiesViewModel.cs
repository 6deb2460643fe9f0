/*
 * Supplies fixed sample connection values for a VistALink connection-parameters window; every
 * property is get-only and set once in the constructor, so no change notifications are ever raised
 * despite the BindableBase base.
 */
using VBECS.Common2.Dto.VistALink;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Module.VistALinkConnect.Design
{
	public class DVistAPropertiesViewModel : Prism.Mvvm.BindableBase
	{
		public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }
		public string WindowCaption { get; } = "VistALink Connection Parameters";

		public DVistAPropertiesViewModel()
		{
			// Get-only auto-properties can be assigned only here in the constructor.
			UserName = "Hey,Buddy,";
			Address = "vbecs.server.example";
			PortNumber = 8001;
			Duz = "110";
			// Left null, so bindings see a missing value.
			CurrentDivisionCode = null;
			ServerInfo = new VistAServerInfoDto("ISC4A3", "BTOU", "BBT", "NLA0::548379109", 5, "TTTTTTT  SSSSS   2222   TTTTTTT EEEEEEE  SSSSS  TTTTTTT \r\n              TTT   SS      222222    TTT   EE      SS        TTT   \r\n              TTT    SSSSS      222   TTT   EEEEE    SSSSS    TTT   \r\n              TTT        SS  2222     TTT   EE           SS   TTT   \r\n              TTT    SSSSS  2222222   TTT   EEEEEEE  SSSSS    TTT   \r\n \r\n \r\nFormerly CLU7TEST\r\n \r\n                        >>>>> NOTICE <<<<<\r\n     This account is established for VBECS Testing and Development.\r\n \r\n          The data in this system is protected by the same\r\n confidentiality regulations, statutes, and penalties for unauthorized\r\n               disclosure as production systems.");
		}

		public string UserName { get; }
		public int PortNumber { get; }
		public string Address { get; }
		public string Duz { get; }
		public string CurrentDivisionCode { get; }
		/// <summary>
		/// Recomputed on each read from Address and PortNumber; with the sample values it yields
		/// vbecs.server.example:8001.
		/// </summary>
		public string Endpoint => $"{Address}:{PortNumber}";
	}
}
