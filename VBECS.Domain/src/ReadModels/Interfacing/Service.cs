/*
 * Read model of a hosted service: its identity, display and Windows service names, network
 * endpoint and version bytes.
 */
using System;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
    public class Service : IEntity<Guid>
    {
        public Service(
            Guid id,
            string name,
            string displayName,
            string windowsServiceName,
            VbecsEndPoint endPoint,
            byte[] version)
        {
            Id = id;
            Name = name;
            DisplayName = displayName;
            WindowsServiceName = windowsServiceName;
            Version = version;

            // Assigned through the plain auto-property, so no endpoint validation runs here and a
            // null endpoint is kept as is.
            EndPoint = endPoint;
        }

        public Guid Id { get; }

        public string DisplayName { get; protected set; }

        public string WindowsServiceName { get; protected set; }

        public string Name { get; protected set; }

        public VbecsEndPoint EndPoint { get; protected set; }

        public byte[] Version { get; protected set; }
    }
}
