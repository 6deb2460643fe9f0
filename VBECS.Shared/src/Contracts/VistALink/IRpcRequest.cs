namespace VBECS.Shared.Contracts.VistALink {
    // A remote procedure call to VistA
    public interface IRpcRequest {
    }

    // The parameters of a remote procedure call, which a caller's callback fills
    public interface IRpcRequestParameters {
    }
}
