/*
 * Service read model for the VistALink service; it adds nothing to the base constructor.
 */
using System;
using VBECS.Domain.Entities;

namespace VBECS.Domain.ReadModels.Interfacing
{
	public class VistALinkService : Service
	{
		public VistALinkService(
			Guid id,
			string name,
			string displayName,
			string windowsServiceName,
			VbecsEndPoint endPoint,
			byte[] version
			)
			: base(id, name, displayName, windowsServiceName, endPoint, version)
		{
		}
	}
}
