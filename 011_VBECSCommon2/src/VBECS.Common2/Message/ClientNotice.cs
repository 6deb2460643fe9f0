namespace VBECS.Common2.Message
{
    public enum ClientNoticeEnum
    {
        UpdateVistALinkToken
    }
}
