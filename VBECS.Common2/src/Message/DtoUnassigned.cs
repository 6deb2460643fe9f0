namespace VBECS.Common2.Message
{
    /// <summary>
    /// The empty result of a command handler.
    /// </summary>
    public class DtoUnassigned : DtoBase
    {
    }
}
