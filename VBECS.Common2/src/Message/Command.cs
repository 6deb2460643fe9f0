using System;
using System.Runtime.Serialization;

namespace VBECS.Common2.Message
{
    /// <summary>
    /// The base of the commands sent to the services: the id of the aggregate to change and the version the client last saw.
    /// </summary>
    [DataContract]
    public abstract class Command
    {
        /// <summary>
        /// Protected, so only subclasses build commands; expectedVersion is stored as given, and
        /// null is not rejected here.
        /// </summary>
        protected Command(Guid id, byte[] expectedVersion)
        {
            Id = id;
            ExpectedVersion = expectedVersion;
        }

        [DataMember]
        public Guid Id { get; }

        [DataMember]
        public byte[] ExpectedVersion { get; }
    }
}
