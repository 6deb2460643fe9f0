namespace VBECS.Shared.Contracts.VistALink {
    // The setup and introductory text a VistA server sends when a broker connects to it
    public interface IVistaLinkServerSetupAndIntroInfo {
        string ServerName { get; }
        string Volume { get; }
        string Uci { get; }
        string Device { get; }
        int NumberOfAttempts { get; }
        string IntroText { get; }
    }
}
