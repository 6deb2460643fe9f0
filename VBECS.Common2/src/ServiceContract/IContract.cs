namespace VBECS.Common2.ServiceContract
{
    /// <summary>
    /// Marks a service contract (and the services implementing it).
    /// </summary>
    public interface IContract
    {
    }
}
