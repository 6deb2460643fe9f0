namespace VBECS.Shared.Contracts.VistALink {
    // The VistA user a broker signed on
    public class VistAUserInfo {
        public string Duz { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
