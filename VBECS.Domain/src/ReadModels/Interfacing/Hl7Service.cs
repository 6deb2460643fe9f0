/*
 * Extends the shared service read model with an alerts email address and two data transmission
 * control values, the acknowledgement timeout and the retransmit attempt count. It stores them
 * exactly as given, without validation.
 */
using System;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
	public class Hl7Service : Service, IAlertable, IDataTransmissionControl
	{
		public  Hl7Service(
			Guid id,
			string name,
			string displayName,
			string windowsServiceName,
			VbecsEndPoint endPoint,
			byte[] version,
			string alertsEmail,
			int ackTimeout,
			int retransmitAttempts)
			: base(id, name, displayName, windowsServiceName, endPoint, version)
		{
			AlertsEmail = alertsEmail;
			AckTimeout = ackTimeout;
			RetransmitAttempts = retransmitAttempts;
		}

		public string AlertsEmail { get; protected set; }

		public int AckTimeout { get; protected set; }

		public int RetransmitAttempts { get; protected set; }
	}
}
