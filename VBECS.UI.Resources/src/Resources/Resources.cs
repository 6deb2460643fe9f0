namespace renrelio.vbecs.UI.Resources.Resources
{
    /// <summary>
    /// Lets callers that import this namespace also write <c>Resources.Messages.Name</c> (as the client's validators do)
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The same texts as <see cref="global::renrelio.vbecs.UI.Resources.Resources.Messages"/>, inherited
        /// </summary>
        public class Messages : global::renrelio.vbecs.UI.Resources.Resources.Messages
        {
            internal Messages()
            {
            }
        }
    }
}
