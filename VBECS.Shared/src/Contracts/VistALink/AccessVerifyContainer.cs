namespace VBECS.Shared.Contracts.VistALink {
    // The codes a user signs on to VistA with; RequestVerifyCodeChangeFlag asks VistA to change the verify code
    public class AccessVerifyContainer {
        public string AccessCode { get; set; }
        public string VerifyCode { get; set; }
        public bool RequestVerifyCodeChangeFlag { get; set; }
        public IVbecsEndPoint VistAEndPoint { get; set; }
    }
}
