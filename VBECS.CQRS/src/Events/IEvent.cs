using System;
using VBECS.CQRS.Messages;

namespace VBECS.CQRS.Events
{
    /// <summary>
    /// Something that happened to an aggregate
    /// </summary>
    public interface IEvent : IMessage
    {
        /// <summary>
        /// Id of the aggregate the event is about
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Row version (SQL rowversion) the event was raised against; null when unknown
        /// </summary>
        byte[] Version { get; set; }

        /// <summary>
        /// When the event happened
        /// </summary>
        DateTimeOffset TimeStamp { get; set; }
    }
}
