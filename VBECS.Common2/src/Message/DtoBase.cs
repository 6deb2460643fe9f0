namespace VBECS.Common2.Message
{
    /// <summary>
    /// The base of every result a service returns.
    /// </summary>
    public abstract class DtoBase
    {
    }
}
