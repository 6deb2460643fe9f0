using System;
using VBECS.Domain.Events;

namespace VBECS.LegacyRepository.EventStore
{
	internal partial class InterfaceEventStore
	{
		/// <summary>
		/// The legacy database holds the fixed set of VBECS interfaces (dbo.HL7Interface and the global configuration);
		/// it takes no new ones.
		/// </summary>
		private void create_vbecs_interface(InterfaceCreatedEvent createdEvent)
		{
			// Always throws, so a caller that creates an interface through this store must expect
			// NotSupportedException.
			throw new NotSupportedException($"The legacy repository holds a fixed set of interfaces; it cannot add {createdEvent.DisplayName}");
		}
	}
}
