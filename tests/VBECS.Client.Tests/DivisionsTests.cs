/*
 * Tests DivisionsPresenter against in-process services wrapped by Adapter, and tests the division
 * editors' validation on their own. DivisionsService returns a fixed list of five divisions. That
 * list differs from VistALinkService's list by a renamed division, a mapped one, a code VistA
 * lacks and one with no VBECS attributes. DivisionsService also records sync commands and printer
 * reads, so tests can count them. Adapter turns each call into a response envelope and folds a
 * BusinessException into it; that is how the accession area failure reaches the presenter. The
 * editor tests build view models directly and read their error texts and their dirty and valid
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using VBECS.ClientDomain.ViewModels;
using VBECS.ClientDomain.Models;
using VBECS.Common2.Dto.ClientContext;
using VBECS.Common2.Dto.Divisions;
using VBECS.Common2.Dto.VistALink;
using VBECS.Common2.Message;
using VBECS.Common2.ServiceContract;
using VBECS.Contract.Interfaces;
using VBECS.Module.ConfigureDivisions.Exceptions;
using VBECS.Module.ConfigureDivisions.Presenters;
using VBECS.Module.ConfigureDivisions.ViewModels;
using Xunit;

namespace VBECS.Tests
{
	/// <summary>
	/// The Configure Divisions module: the presenter that merges the VistA divisions with the VBECS ones into the list's
	/// states, and the editors' validators with the texts of the module's resources
	/// </summary>
	public class DivisionsTests
	{
		/// <summary>
		/// Fixed ids let DivisionsService link records together: every defined division's fields
		/// name Facility, MAPLE's attributes point at Riverton, and the Lakeside id is what the
		/// sync assertion expects.
		/// </summary>
		private static readonly Guid Facility = Guid.Parse("7a1c0e52-3b4d-4f6a-8b9c-0d1e2f3a4b01");
		private static readonly Guid Riverton = Guid.Parse("7a1c0e52-3b4d-4f6a-8b9c-0d1e2f3a4b02");
		private static readonly Guid Lakeside = Guid.Parse("7a1c0e52-3b4d-4f6a-8b9c-0d1e2f3a4b03");
		private static readonly Guid Closed = Guid.Parse("7a1c0e52-3b4d-4f6a-8b9c-0d1e2f3a4b04");
		private static readonly Guid Maple = Guid.Parse("7a1c0e52-3b4d-4f6a-8b9c-0d1e2f3a4b05");

		[Fact]
		public async Task ThePresenterMergesVistAAndVbecsDivisionsIntoTheirStatesAndSyncsRenamedOnes()
		{
			// The service is kept in a variable so the test can read its Synced list after the
			// presenter has run.
			var divisions = new DivisionsService();
			var presenter = new DivisionsPresenter(new Adapter<IVistALinkService>(new VistALinkService()), new Adapter<IDivisionsService>(divisions),
				new Adapter<INationalFacilityService>(new FacilitiesService()), new EventAggregator());

			var list = await presenter.GetDivisionsAsync();

			// The states follow DivisionsService's order. RIVERTON and LAKESIDE are Defined. MAPLE
			// is Mapped through Riverton's id. The division with code 600, which VistALinkService
			// does not list and whose VistA name is null, is Invalid. OAKDALE, which has no VBECS
			// attributes, is Undefined.
			Assert.Equal(new[] { DivisionStateEnum.Defined, DivisionStateEnum.Defined, DivisionStateEnum.Mapped, DivisionStateEnum.Invalid, DivisionStateEnum.Undefined },
				list.Select(division => division.State).ToArray());
			Assert.Equal("RIVERTON (589)", list[0].DisplayName);
			// The description joins the service type (fields() gives RIVERTON full service) with
			// the facility name from FacilitiesService's list.
			Assert.Equal("Full Service, Facility: Midwest Blood Center", ((DivisionListItemViewModel)list[0]).Description);
			// A mapped division's description names its parent by that parent's display name, here
			// RIVERTON with code 589.
			Assert.Equal("Orders are mapped to RIVERTON (589)", ((DivisionListItemViewModel)list[2]).Description);
			// The display name falls back to the offline name CLOSED, because this division's
			// VistA name is null.
			Assert.Equal("CLOSED (600)", list[3].DisplayName);
			// Only LAKESIDE is synced. Its stored name LAKESIDE HOSPITAL differs from VistA's
			// LAKESIDE, and the sync command carries VistA's name.
			var synced = Assert.Single(divisions.Synced);
			Assert.Equal(Lakeside, synced.Id);
			Assert.Equal("LAKESIDE", synced.VistADivisionName);
			// GetDivisions hands back the very list built by the async call, without another read.
			Assert.Same(list, presenter.GetDivisions());
		}

		[Fact]
		public async Task ThePresenterReadsThePrintersAgainAfterAResetAndReportsAFailedAccessionAreaRead()
		{
			var divisions = new DivisionsService();
			var presenter = new DivisionsPresenter(new Adapter<IVistALinkService>(new VistALinkService()), new Adapter<IDivisionsService>(divisions),
				new Adapter<INationalFacilityService>(new FacilitiesService()), new EventAggregator());

			// The first call reads from the service and the second is answered without a read.
			// After Reset the third call reads again, so the count is two.
			Assert.Equal(new[] { "LABPRINTER" }, await presenter.GetPrinters());
			await presenter.GetPrinters();
			presenter.Reset();
			await presenter.GetPrinters();

			Assert.Equal(2, divisions.PrinterReads);
			// VistALinkService.GetAccessionAreas throws a BusinessException. Adapter stores it in
			// the response, and the presenter raises it as ServiceException.
			await Assert.ThrowsAsync<ServiceException>(() => presenter.GetAccessionAreas());
		}

		[Fact]
		public void TheFacilityEditorAsksForAFacility()
		{
			// The second constructor argument is null, so the editor starts with nothing selected
			// and with the facility error already present.
			var fields = new List<FacilityFieldViewModel> { new FacilityFieldViewModel(new FacilityDto(Facility, "1234567", "Midwest Blood Center"), null) };
			var editor = new ValidatableSelectFacilityViewModel(fields, null, field => true, "Associated FDA Registered Facility", "Associate new facility");

			Assert.Equal(new[] { "Please select your FDA facility." }, editor.GetErrorsCollection("SelectedField"));
			// Validating null directly returns the same text that the errors collection holds.
			Assert.Equal("Please select your FDA facility.", editor.ValidateProperty("SelectedField", null));
			Assert.True(editor.HasErrors);
			// Choosing the only field clears the error, and since it differs from the null start,
			// the editor becomes dirty and valid.
			editor.SelectedField = fields[0];
			Assert.False(editor.HasErrors);
			Assert.True(editor.IsDirtyAndValid);
		}

		[Fact]
		public void AnEditorStartsCleanWithItsValueWithoutAskingToChangeIt()
		{
			var asked = 0;
			// The first delegate always passes. The second counts its calls and returns false.
			var editor = new UpdateBooleanFieldViewModel(true, "Division Full Service", "Mark as Transfusion Only Service", vm => true, vm => { asked++; return false; }, null);

			// Constructing with true calls neither delegate and leaves the editor clean.
			Assert.Equal(new object[] { true, false, 0 }, new object[] { editor.Data, editor.IsDirty, asked });
			editor.Data = false;
			// Setting false asks once, and the false answer leaves Data at true, so the change is
			// refused.
			Assert.Equal(new object[] { true, 1 }, new object[] { editor.Data, asked });
		}

		[Fact]
		public void TheParentDivisionEditorAsksForAParent()
		{
			var fields = new List<ParentDivisionField> { new ParentDivisionField("RIVERTON (589)", Guid.NewGuid()) };
			// This editor takes no initial value, so it starts with the parent error until a field
			// is chosen.
			var editor = new ValidatableSelectParentDivisionViewModel(fields, field => true, "VBECS Division", "Assign orders mapping");

			Assert.Equal(new[] { "Please select a parent division." }, editor.GetErrorsCollection("SelectedField"));
			editor.SelectedField = fields[0];
			Assert.True(editor.IsDirtyAndValid);
		}

		[Fact]
		public void TheTimeZoneEditorAsksForATimeZone()
		{
			var zones = new List<TimeZoneDto> { new TimeZoneDto('C', "Central Standard", "Central Standard Time") };
			// This is the same pattern as the facility editor, with a null start and its own error
			// text, "Select a time zone".
			var editor = new ValidatableUpdateTimeZoneViewModel(zones, null, field => true, "Time Zone", "Assign new time settings", false);

			Assert.Equal(new[] { "Select a time zone" }, editor.GetErrorsCollection("SelectedField"));
			editor.SelectedField = zones[0];
			Assert.True(editor.IsDirtyAndValid);
		}

		[Fact]
		public void TheDefineFormAsksForAnAccessionAreaAndAReportPrinterAndIsReadyWhenAllIsChosen()
		{
			// Each list offers exactly one choice, so the selections below can take Fields[0].
			var form = new DefineDivisionViewModel("589GB", "MAPLE", new List<FacilityDto> { new FacilityDto(Facility, "1234567", "Midwest Blood Center") },
				new List<AccessionAreaDto> { new AccessionAreaDto(1, "BLOOD BANK") }, new List<TimeZoneDto> { new TimeZoneDto('C', "Central Standard", "Central Standard Time") },
				new List<string> { "LABPRINTER" }, vm => true, null);

			Assert.Equal(new[] { "Select an Accession Area" }, form.SelectAccessionArea.GetErrorsCollection("SelectedField"));
			Assert.Equal(new[] { "Select a Report Printer" }, form.SelectPrinter.GetErrorsCollection("SelectedField"));
			form.SelectFacility.SelectedField = form.SelectFacility.Fields[0];
			form.SelectAccessionArea.SelectedField = form.SelectAccessionArea.Fields[0];
			form.SelectTimeZoneViewModel.SelectedField = form.SelectTimeZoneViewModel.Fields[0];
			// The printer is still unselected, so the form is not yet valid even with the other
			// three choices made.
			Assert.False(form.IsDirtyAndValid);
			form.SelectPrinter.SelectedField = form.SelectPrinter.Fields[0];
			Assert.False(form.SelectPrinter.HasErrors);
			// The form becomes valid only once the printer is chosen as well, so each required
			// selection counts.
			Assert.True(form.IsDirtyAndValid);
			// The lock timeout selector needs no choice; it starts with a selection whose Data is
			// 5.
			Assert.Equal(5, (int)form.SelectLockTimeout.SelectedField.Data);
		}

		/// <summary>
		/// Answers the presenter's calls from a service the test holds, as the client's adapter does: a business
		/// exception the service throws comes back in the response
		/// </summary>
		private class Adapter<TService> : IServiceAdapter<TService>
		{
			private readonly TService _service;

			public Adapter(TService service)
			{
				_service = service;
			}

			public Task<IDictionary<Guid, IDtoResponseEnvelop<TResult>>> ExecuteAsync<TResult>(IDictionary<Guid, Func<TService, TResult>> commands, bool silent = false) where TResult : DtoBase
			{
				// Each command runs at once and its envelope is keyed by the command's Guid. The
				// task is already complete, and silent is ignored.
				return Task.FromResult<IDictionary<Guid, IDtoResponseEnvelop<TResult>>>(commands.ToDictionary(command => command.Key, command => Execute(command.Value, silent)));
			}

			public Task<IDtoResponseEnvelop<TResult>> ExecuteAsync<TResult>(Func<TService, TResult> command, bool silent = false) where TResult : DtoBase
			{
				return Task.FromResult(Execute(command, silent));
			}

			public Task<IDtoResponseEnvelop<IEnumerable<TResult>>> ExecuteAsync<TResult>(Func<TService, IEnumerable<TResult>> command, bool silent = false) where TResult : DtoBase
			{
				return Task.FromResult(Execute(command, silent));
			}

			public IDtoResponseEnvelop<TResult> Execute<TResult>(Func<TService, TResult> command, bool silent = false) where TResult : DtoBase
			{
				// Both Execute overloads bind the call to the held service and hand it to answer;
				// the async overloads end up here too.
				return answer(() => command(_service));
			}

			public IDtoResponseEnvelop<IEnumerable<TResult>> Execute<TResult>(Func<TService, IEnumerable<TResult>> command, bool silent = false) where TResult : DtoBase
			{
				return answer(() => command(_service));
			}

			/// <summary>
			/// Only BusinessException is caught and added to the response's business exceptions.
			/// Any other exception propagates to the caller, including the NotSupportedException of
			/// members the tests do not reach.
			/// </summary>
			private static IDtoResponseEnvelop<T> answer<T>(Func<T> call)
			{
				try
				{
					// A call that succeeds returns its result wrapped in a response.
					return new DtoResponse<T>(call());
				}
				catch (BusinessException exception)
				{
					var response = new DtoResponse<T>();
					response.Response.AddBusinessException(exception);
					return response;
				}
			}
		}

		/// <summary>
		/// VistA's divisions: RIVERTON, LAKESIDE, MAPLE and OAKDALE; its accession areas cannot be read
		/// </summary>
		private class VistALinkService : IVistALinkService
		{
			public IEnumerable<VistaDivisionDto> GetDivisions()
			{
				// Three of these codes match DivisionsService entries that have attributes. 589CC
				// matches the entry without attributes. Code 600 is not listed here at all.
				return new[] { new VistaDivisionDto("589", "RIVERTON"), new VistaDivisionDto("589A4", "LAKESIDE"), new VistaDivisionDto("589GB", "MAPLE"), new VistaDivisionDto("589CC", "OAKDALE") };
			}

			public IEnumerable<AccessionAreaDto> GetAccessionAreas()
			{
				// This always fails, which is what drives the presenter's error path in the
				// printer test.
				throw new BusinessException(BusinessExceptionEnum.DataAccessException, "VistA did not answer");
			}

			/// <summary>
			/// Members that no test reaches throw NotSupportedException.
			/// </summary>
			public IEnumerable<VistaUserDto> GetUsers() => throw new NotSupportedException();

			public AuthenticationTokenDto ReNewToken(string token) => throw new NotSupportedException();
		}

		/// <summary>
		/// The national list of facilities: one
		/// </summary>
		private class FacilitiesService : INationalFacilityService
		{
			public IEnumerable<FacilityDto> GetNationalFacilities()
			{
				return new[] { new FacilityDto(Facility, "1234567", "Midwest Blood Center") };
			}

			public FacilityDetailsDto GetNationalFacilityDetails(Guid nationalFacilityId) => throw new NotSupportedException();
		}

		/// <summary>
		/// VBECS's divisions as the repository merges them with VistA's: RIVERTON defined, LAKESIDE defined under its old
		/// name, MAPLE's orders mapped to RIVERTON, CLOSED defined but gone from VistA, OAKDALE only in VistA
		/// </summary>
		private class DivisionsService : IDivisionsService
		{
			/// <summary>
			/// These public fields are read by the tests: every sync command received, and how many
			/// times GetReportPrinters ran.
			/// </summary>
			public readonly List<SyncDivisionWithVistADataCommand> Synced = new List<SyncDivisionWithVistADataCommand>();
			public int PrinterReads;

			public IEnumerable<AdminDivisionDto> GetDivisionsForAdmin(IList<VistaDivisionDto> vistaDivisions = null)
			{
				// The argument is ignored, and the same five divisions come back on every call.
				return new[]
				{
					new AdminDivisionDto("589", "RIVERTON", new AdminDivisionAtributes(Riverton, null, fields("RIVERTON", true), new byte[] { 1 })),
					new AdminDivisionDto("589A4", "LAKESIDE", new AdminDivisionAtributes(Lakeside, null, fields("LAKESIDE HOSPITAL", false), new byte[] { 2 })),
					new AdminDivisionDto("589GB", "MAPLE", new AdminDivisionAtributes(Maple, Riverton, null)),
					new AdminDivisionDto("600", null, new AdminDivisionAtributes(Closed, null, fields("CLOSED", true), new byte[] { 3 })),
					new AdminDivisionDto("589CC", "OAKDALE", null)
				};
			}

			private static VbecsDivisionFields fields(string offlineName, bool isFullService)
			{
				// Only the offline name and service type vary. Every division gets Facility and
				// LABPRINTER, the printer that GetReportPrinters also returns.
				return new VbecsDivisionFields(offlineName, isFullService, Facility, 1, 5, null, false, "LABPRINTER", true, 'C', 5, 14, null, null);
			}

			public DtoUnassigned Handle(SyncDivisionWithVistADataCommand command)
			{
				// Commands are recorded in arrival order, so Assert.Single can tell that exactly
				// one sync was sent.
				Synced.Add(command);
				return new DtoUnassigned();
			}

			public DtoGeneric<IEnumerable<string>> GetReportPrinters()
			{
				// The count rises on each call, letting the test tell a cached answer from a fresh
				// read.
				PrinterReads++;
				return new DtoGeneric<IEnumerable<string>>(new[] { "LABPRINTER" });
			}

			public DtoUnassigned Handle(DefineDivisionCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(UndefineDivisionCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(UndefineInvalidDivisionCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignNewDivisionFacilityCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignDivisionServiceTypeCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignNewLockTimeoutCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(ChangeLabelPrinterEndPointCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignTimeSettingsCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignAccessionAreaCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignReportPrinterCommand command) => throw new NotSupportedException();
			public DtoUnassigned Handle(AssignOrdersMappingCommand command) => throw new NotSupportedException();
			public AdminDivisionDto GetDivisionForAdministration(Guid id, IList<VistaDivisionDto> vistaDivisions = null) => throw new NotSupportedException();
			public IEnumerable<TimeZoneDto> GetTimeZones() => throw new NotSupportedException();
			public DtoGeneric<Guid?> FindInactiveDivisionIdByCode(string divisionCode) => throw new NotSupportedException();
			public DtoGeneric<Guid?> FindInactiveMappedDivisionIdByCode(string divisionCode) => throw new NotSupportedException();
		}
	}
}
