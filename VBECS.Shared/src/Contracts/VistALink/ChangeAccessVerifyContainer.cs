namespace VBECS.Shared.Contracts.VistALink {
    // A verify-code change: the old code, the new one and the new one typed again
    public class ChangeAccessVerifyContainer {
        public string OldVerifyCode { get; set; }
        public string VerifyCode { get; set; }
        public string VerifyCodeCheck { get; set; }
    }
}
