namespace VBECS.Common2.Message
{
    public enum BusinessWarningEnum
    {
        Informational,
        Operational
    }
}
