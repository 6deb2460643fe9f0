/*
 * Reads national facilities and global configuration through administrator adapters. The facility
 * test finds one facility by its FDA registration number and fetches its details by id; an id that
 * matches no facility answers with a DataMissingException business exception instead of a result.
 * The configuration test reads every setting of Hl7Service and checks each one carries that
 * application name.
 */
using System;
using System.Linq;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The national facilities and the global configuration of the administrator client
	/// </summary>
	public class FacilitiesAndConfigurationTests
	{
		[Fact]
		public void TheNationalFacilitiesAreListedWithTheirDetailsAndAnUnknownOneIsMissing()
		{
			var facilities = Administration.Service<INationalFacilityService>();
			var lakes = Administration.Result(facilities.Execute(s => s.GetNationalFacilities())).Single(f => f.FdaRegNumber == "7654321");

			var details = Administration.Result(facilities.Execute(s => s.GetNationalFacilityDetails(lakes.Id)));

			// The address is two lines joined by Environment.NewLine, so the expected string
			// builds the same way.
			Assert.Equal(new object[] { "Lakes Community Blood Bank", "200 Donor Road" + Environment.NewLine + "Madison, WI 53703", "608-555-0100", true, false },
				new object[] { details.Name, details.Address, details.Phone, details.CollectionFacility, details.TestingFacility });
			Assert.Equal(BusinessExceptionEnum.DataMissingException, facilities.Execute(s => s.GetNationalFacilityDetails(Guid.NewGuid())).Response.BusinessException.Type);
		}

		[Fact]
		public void TheSettingsOfAnApplicationAreRead()
		{
			var settings = Administration.Result(Administration.Service<IGlobalConfigurationService>().Execute(s => s.GetByApplicationName("Hl7Service"))).GlobalConfigurations;

			Assert.Equal("3", settings.Single(c => c.Key == "VBECS_ReTransmitAttempts").Value);
			Assert.All(settings, c => Assert.Equal("Hl7Service", c.ApplicationName));
		}
	}
}
