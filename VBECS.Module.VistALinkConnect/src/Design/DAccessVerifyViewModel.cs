/*
 * Supplies fixed sample values for an access/verify connection dialog so bindings have data to
 * show; the constructor fills every property, and nothing else in the class acts on them.
 */
using VBECS.Common2.Dto.VistALink;

namespace VBECS.Module.VistALinkConnect.Design
{
	public class DAccessVerifyViewModel : Prism.Mvvm.BindableBase
	{
		private bool? _dialogResult;
		private bool _pivMode;
		private string _access;
		private string _verify;
		private VistAServerInfoDto _vistAServerInfo;
		/// <summary>
		/// Each setter goes through Prism's SetProperty, which stores the value and raises
		/// PropertyChanged only when the new value differs from the stored one.
		/// </summary>
		public bool? DialogResult { get { return _dialogResult; } set { SetProperty(ref _dialogResult, value); } }
		public bool PivMode { get { return _pivMode; } set { SetProperty(ref _pivMode, value); } }
		public string Access { get { return _access; } set { SetProperty(ref _access, value); } }
		public string Verify { get { return _verify; } set { SetProperty(ref _verify, value); } }
		public VistAServerInfoDto VistAServerInfo { get { return _vistAServerInfo; } set { SetProperty(ref _vistAServerInfo, value); } }

		/// <summary>
		/// Plain auto-property, so changing it after construction raises no change notification.
		/// </summary>
		public string WindowCaption { get; set; } = "Connect To VistALink";
		public DAccessVerifyViewModel()
		{
			Access = "AccessName";
			Verify = "VerifyName";
			PivMode = true;
			// Sample server info built from placeholder identifiers, a number and a multi-line
			// banner text with CR/LF line breaks.
			VistAServerInfo = new VistAServerInfoDto("ISC4A3_VBECS_VBECS", "BTOU_VBECS_VBECS_VBECS_VBECS", "BBT_VBECS_VBECS", "NLA0::548379109_VBECS_VBECS", 5, "TTTTTTT  SSSSS   2222   TTTTTTT EEEEEEE  SSSSS  TTTTTTT \r\n              TTT   SS      222222    TTT   EE      SS        TTT   \r\n              TTT    SSSSS      222   TTT   EEEEE    SSSSS    TTT   \r\n              TTT        SS  2222     TTT   EE           SS   TTT   \r\n              TTT    SSSSS  2222222   TTT   EEEEEEE  SSSSS    TTT   \r\n \r\n \r\nFormerly CLU7TEST\r\n \r\n                        >>>>> NOTICE <<<<<\r\n     This account is established for VBECS Testing and Development.\r\n \r\n          The data in this system is protected by the same\r\n confidentiality regulations, statutes, and penalties for unauthorized\r\n               disclosure as production systems.");
		}

	}
}
