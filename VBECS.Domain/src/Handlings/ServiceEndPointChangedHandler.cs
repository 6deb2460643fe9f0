/*
 * Validates a service's new TCP port before the change is accepted and throws a BusinessException
 * to veto it. The port must not be configured for any other service and must not be in use on this
 * machine. When both checks pass, the method simply returns.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using VBECS.Domain.Events;
using VBECS.Domain.Helpers.Domain;
using VBECS.Domain.Resources;
using VBECS.CQRS.Messages;
using VBECS.Common2.Message;
using VBECS.Domain.RepositoryContracts;

namespace VBECS.Domain.Handlings
{
    public class ServiceEndPointChangedHandler : IHandles
    {
        private readonly IInterfaceRepository _interfaceRepository;

        public ServiceEndPointChangedHandler(IInterfaceRepository interfaceRepository)
        {
            _interfaceRepository = interfaceRepository;

        }

        private bool is_port_busy(int port)
        {
            // Returns true if any active TCP connection has this port as its local port, or if any
            // TCP listener is bound to it. For example, a port where a process is listening is
            // treated as busy even when it has no open connections.
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(x => x.LocalEndPoint.Port == port)
                || IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(x => x.Port == port);
        }

        public bool CanHandle<T>(T message) where T : IMessage
        {
            Type messageType = typeof(T);
            return typeof(ServiceEndPointChangedEvent).IsAssignableFrom(messageType);
        }

        public void Handle<T>(T message) where T : IMessage
        {
            if (!CanHandle(message))
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage, "Invalid Operation", new ArgumentException("Not supported message type", "message"));
            }

            ServiceEndPointChangedEvent @event = message as ServiceEndPointChangedEvent;

            // The service's own record is excluded, so only other services count. For example,
            // with A on 8001 and B on 8002, an event moving A to 8002 finds B and throws with B's
            // display name. SingleOrDefault throws InvalidOperationException if two other services
            // already share the new port.
            var existingTcpServices = _interfaceRepository.GetServices().SingleOrDefault(x => x.Id != @event.Id && x.EndPoint.PortNumber == @event.NewEndPoint.PortNumber);

            if (existingTcpServices != null)
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage,
                string.Format(Messages.TheCurrentServiceCannotHaveTheSamePortNumberAsThe, existingTcpServices.DisplayName));
            }

            // The operating-system check runs only after the configuration check has found no
            // clash.
            if (is_port_busy(@event.NewEndPoint.PortNumber))
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage,
                 string.Format(Messages.TheSpecificPortNumberIsCurrentlyBeingUsedByAnotherProcess, @event.NewEndPoint.PortNumber));
            }

        }
    }
}
