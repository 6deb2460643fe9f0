namespace VBECS.Module.ConfigureUsers.Resources
{
    using System.Diagnostics.CodeAnalysis;
    using System.Resources;

    public class Messages
    {
        private static byte[] resourceMan;

    }
}
