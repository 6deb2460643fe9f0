/*
 * Immutable copy of a VistALink server's setup and intro values. It implements the same interface
 * it can be built from, so it can stand in wherever IVistaLinkServerSetupAndIntroInfo is read.
 */
using VBECS.Common2.Message;
using VBECS.Shared.Contracts.VistALink;

namespace VBECS.Common2.Dto.VistALink
{
    public class VistAServerInfoDto : DtoBase, IVistaLinkServerSetupAndIntroInfo
    {
        public VistAServerInfoDto(string serverName, string volume, string uci, string device, int numberOfAttempts,
            string introText)
        {
            ServerName = serverName;
            Volume = volume;
            Uci = uci;
            Device = device;
            NumberOfAttempts = numberOfAttempts;
            IntroText = introText;
        }

        /// <summary>
        /// Copies all six members from any implementation by chaining to the first constructor. A
        /// null serverInfo throws NullReferenceException while the arguments are being read, before
        /// any property is set.
        /// </summary>
        public VistAServerInfoDto(IVistaLinkServerSetupAndIntroInfo serverInfo)
            : this(serverInfo.ServerName, serverInfo.Volume, serverInfo.Uci, serverInfo.Device,
                serverInfo.NumberOfAttempts, serverInfo.IntroText)
        {
        }

        public string ServerName { get; }
        public string Volume { get; }
        public string Uci { get; }
        public string Device { get; }
        public int NumberOfAttempts { get; }
        public string IntroText { get; }
    }
}
