using System;
using System.Collections.Specialized;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// Represents a collection of server connection information.
    /// </summary>
    public class ServerConnectionInfoCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// Because this constructor is private, only code inside this class can create a
        /// collection.
        /// </summary>
        private ServerConnectionInfoCollection() { }

        /// <summary>
        /// Retrieves instance of the <b>ServerConnectionInfo</b> class from the collection bybed on the <code>handle</code> provided
        /// </summary>
        /// <param name="handle">String by which <b>ServerConnectionInfo</b> must be retrieved</param>
        /// <returns>An instance of the <b>ServerConnectionInfo</b> class from the collection bybed on the <code>handle</code> provided</returns>
        public ServerConnectionInfo GetServerConnectionInfoByHandle(string handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            // BaseGet returns null for an unknown handle, and its default key match ignores case.
            // A stored value of another type fails the cast.
            return (ServerConnectionInfo)base.BaseGet(handle);
        }
    }
}
