/*
 * After an interface's external endpoint changes, restarts the HL7 dispatcher Windows service when
 * that interface is of the Generic type. The service name depends on whether the environment is
 * production. A restart that fails does not throw; it is reported as a warning through the request
 * context's notifier, so handling of the event still completes.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using VBECS.CQRS.Messages;
using VBECS.Domain.AppServices;
using VBECS.Domain.Events;
using VBECS.Domain.Helpers.Domain;
using VBECS.Common2.Message;
using VBECS.Domain.ReadModels;
using VBECS.Domain.RepositoryContracts;
using VBECS.Common2.Dto.Interfacing;

namespace VBECS.Domain.Handlings
{
    public class InterfaceEndPointChangedHandler : IHandles
    {
        private readonly IInterfaceRepository _interfaceRepository;
        private readonly IRequestContext _requestContext;

        public InterfaceEndPointChangedHandler(IRequestContext requestContext, IInterfaceRepository interfaceRepository)
        {
            _interfaceRepository = interfaceRepository;
            _requestContext = requestContext;
        }

        /// <summary>
        /// Returns true only when the service ends up Running. A running, paused or pending service
        /// is stopped and then started, and a stopped one is only started. Each wait allows up to
        /// 10 seconds.
        /// </summary>
        bool restart_service(string windowsServiceName)
        {
            using (ServiceController controller = new ServiceController(windowsServiceName))
            {
                try
                {
                    switch (controller.Status)
                    {
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.StopPending:
                        case ServiceControllerStatus.Running:
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.Paused:
                            controller.Stop();
                            // On timeout, WaitForStatus throws
                            // System.ServiceProcess.TimeoutException. The catch below turns that
                            // into false, the same as when the status check fails.
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                            if (controller.Status == ServiceControllerStatus.Stopped)
                            {
                                controller.Start();
                                controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                                return controller.Status == ServiceControllerStatus.Running;
                            }
                            else
                            {
                                return false;
                            }
                        case ServiceControllerStatus.Stopped:
                            controller.Start();
                            controller.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                            return controller.Status == ServiceControllerStatus.Running;
                        // Any other status returns false without touching the service.
                        default:
                            return false;
                    }
                }
                catch (Exception)
                {
                    // Every failure, including a missing service or a lack of rights, becomes
                    // false, which the caller reports as a warning.
                    return false;
                }
            }
        }

        public bool CanHandle<T>(T message) where T : IMessage
        {
            // The check uses the generic argument T, not the message's runtime type.
            Type messageType = typeof(T);
            return typeof(InterfaceExternalEndPointChangedEvent).IsAssignableFrom(messageType);
        }

        public void Handle<T>(T message) where T : IMessage
        {
            if (!CanHandle(message))
            {
                throw new BusinessException(BusinessExceptionEnum.DataMessage, "Invalid Operation", new ArgumentException("Not supported message type", "message"));
            }

            var @event = message as InterfaceExternalEndPointChangedEvent;
            // Single throws if no interface, or more than one, has the event's Id.
            var inter = _interfaceRepository.GetInterfaces().Single(x => x.Id == @event.Id);
            string serviceName = _requestContext.UserContext.VbecsEnvironment.IsProduction ? "VBECS Prod HL7 Dispatcher" : "VBECS Test HL7 Dispatcher";
            // The && short-circuits, so a non-Generic interface never triggers a restart or a
            // warning.
            if (inter.Type == InterfacingTypeEnum.Generic && !restart_service(serviceName))
            {
                _requestContext.Notifier.AddWarning(BusinessWarningEnum.Generic, serviceName + " service failed to restart. Please contact VBECS support to have the service restarted.");
            }
        }
    }
}
