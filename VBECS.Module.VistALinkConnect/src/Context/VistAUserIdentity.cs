/*
 * Holds one VistA user's identity as values fixed at construction, except for the authentication
 * token, which can be swapped later.
 */
using VBECS.Common2.ClientContext;
using VBECS.Shared.Contracts;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Module.VistALinkConnect.Context
{
	/// <summary>
	/// Value in user context about VistA user identity
	/// </summary>
	public class VistAUserIdentity : IVistAUserIdentity
	{
		public VistAUserIdentity(string duz, string name, IAuthenticationToken token, IVbecsEndPoint endPoint, IVistaLinkServerSetupAndIntroInfo serverInfo)
		{
			Duz = duz;
			Name = name;
			Token = token;
			EndPoint = endPoint;
			ServerInfo = serverInfo;
		}

		public string Name { get; }
		public string Duz { get; }
		/// <summary>
		/// The only settable property, so a new token, or null, can replace the current one.
		/// </summary>
		public IAuthenticationToken Token { get; set; }
		public IVbecsEndPoint EndPoint { get; }
		public IVistaLinkServerSetupAndIntroInfo ServerInfo { get; }
	}
}
