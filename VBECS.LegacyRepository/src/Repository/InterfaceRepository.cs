/*
 * Builds the administrative view of the external interfaces and listener services by combining HL7
 * interface rows from the spHL7GetInterface stored procedure with global configuration settings
 * and end points from the end-point repository. GetInterfaces always puts the VistALink entry
 * first, then adds one entry for each recognized HL7 row. GetServices describes the VistALink and
 * HL7 listener services. getInterfaceToEndPointIdMapping pairs the same fixed identifiers with raw
 * end-point ids. Configuration lookups use Single on a key, so a missing or duplicated setting
 * throws instead of yielding a default.
 */
using Unity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using renrelio.vbecs.Common;
using VBECS.RepositoryDomain.Entities;
using VBECS.RepositoryDomain.Interfaces;
using VBECS.Domain.Entities;
using VBECS.Domain.ReadModels.Interfacing;
using VBECS.Domain.RepositoryContracts;
using VBECS.Shared.Contracts;
using VbecsEndPoint = VBECS.Domain.Entities.VbecsEndPoint;

namespace VBECS.LegacyRepository.Repository
{
    public class InterfaceRepository : IInterfaceRepository
    {
        private readonly IVbecsEndPointRepository _endPointRepository;
        private readonly IGlobalConfigurationRepository _globalConfigurationRepository;

        /// <summary>
        /// Maps interface and service names to fixed GUIDs, so the same name always produces the
        /// same identifier across calls and across the three public methods. Lookups are
        /// case-sensitive, and an unknown name throws KeyNotFoundException.
        /// </summary>
        private readonly IDictionary<string, Guid> _interfacingIdLookup = new Dictionary<string, Guid>
            {
                { "VistALink", Guid.Parse("62791970-66E1-4DEC-8C8B-FA0F41D5DAD8")},
                { "CPRS", Guid.Parse("1DFEDBFD-678B-4D7D-A95C-A925267161FB")},
                { "BCE_COTS", Guid.Parse("00F37FE0-D9A6-455C-8058-7A4957AC8CB9")},
                { "Auto_Instrument", Guid.Parse("0284FBE4-BFC0-44D1-966D-F410EAAFC8FC")},
                { "Patient_Update", Guid.Parse("D893FF19-D9D6-4A5B-BE99-6BFE08FB94FC")},
                { "Patient_Merge", Guid.Parse("03954D8A-E3D7-45C2-A9F0-6C148E00B417")},
                { ApplicationNames.VistALinkService, Guid.Parse("CECABB61-F066-45C7-8A82-FB2389AEFDC7")},
                { ApplicationNames.Hl7Service, Guid.Parse("6474D04E-F425-438C-B56D-50A4E7C66ABC")}
            };

        public InterfaceRepository(IVbecsEndPointRepository endPointRepository,
                                   IGlobalConfigurationRepository globalConfigurationRepository)
        {
            // Guards fail at construction time so a missing dependency is not first seen as a
            // NullReferenceException deep inside a query.
            if (endPointRepository == null) throw new ArgumentNullException("endPointRepository");
            if (globalConfigurationRepository == null) throw new ArgumentNullException("globalConfigurationRepository");

            _endPointRepository = endPointRepository;
            _globalConfigurationRepository = globalConfigurationRepository;
        }

        /// <summary>
        /// Reads both configuration sets once up front, and every branch below picks its settings
        /// out of them by key.
        /// </summary>
        public IList<InterfaceAdmin> GetInterfaces()
        {
            var interfaces = new List<InterfaceAdmin>();

            // Get HL7 configurations - Used By CPRS, BCE_COTS
            var hl7Configurations = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Hl7Service);

            // Get VistaLink configurations - USED BY VistaLink Interface
            var vbecsConfigurations = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs);

            // The VistALink entry comes from the Vbecs configuration set rather than from an HL7
            // row, and its two end points are loaded by parsing the ids stored under
            // Interface_Vista_EndPoint and Interface_Vista_BrokerEndPoint. For example, a stored
            // value of "12" is parsed to 12 and then looked up with GetById(12).
            interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["VistALink"],
                                              "VistALink",
                                              "VistALink",
                                              null,
                                              true,
                                              true,
                                              new ExternalVistALinkAttributes(
                                                _endPointRepository.GetById(int.Parse(vbecsConfigurations.Single(x=>x.Id.Key== "Interface_Vista_EndPoint").Value)),
                                                _endPointRepository.GetById(int.Parse(vbecsConfigurations.Single(x => x.Id.Key == "Interface_Vista_BrokerEndPoint").Value))),
                                              new byte[0]));

            // ToList runs the stored procedure once before the loop. Entries keep the row order, a
            // row whose name matches no branch adds nothing, and a name returned twice is added
            // twice.
            get_hl7_interfaces().ToList().ForEach(hl7Interface =>
                {
                    if (hl7Interface.Name == "CPRS")
                    {
                        // For CPRS the end point comes from the row's EndPointId, while the active
                        // flag and facility id come from the Interface_CPRS_* settings. bool.Parse
                        // accepts only "True" or "False", ignoring case, and throws on anything
                        // else.
                        interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["CPRS"],
                                                          "CPRS",
                                                          "CPRS HL7 OERR",
                                                          "HL7 interface for sending/receiving information between VBECS and OERR VistA link",
                                                          bool.Parse(hl7Configurations.Single(x=>x.Id.Key== "Interface_CPRS_IsActive").Value),
                                                          true,
                                                          new ExternalHl7Attributes(
                                                              _endPointRepository.GetById(hl7Interface.InterfaceEndPointId),hl7Configurations.Single(x => x.Id.Key == "Interface_CPRS_FacilityID").Value),
                                                          new byte[0]));
                    }
                    else if (hl7Interface.Name == "BCE_COTS")
                    {
                        // BCE_COTS follows the same pattern as CPRS but uses its own
                        // Interface_BCE_COTS_* settings and passes false for the export flag.
                        interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["BCE_COTS"],
                                                          "BCE_COTS",
                                                          "BCE COTS",
                                                          null,
                                                          bool.Parse(hl7Configurations.Single(x => x.Id.Key == "Interface_BCE_COTS_IsActive").Value),
                                                          false, //No export ability
                                                          new ExternalHl7Attributes(
                                                              _endPointRepository.GetById(hl7Interface.InterfaceEndPointId),hl7Configurations.Single(x => x.Id.Key == "Interface_BCE_COTS_FacilityID").Value),
                                                          new byte[0]));
                    }
                    else if (hl7Interface.Name == "Auto_Instrument")
                    {
                        // Auto_Instrument, Patient_Update and Patient_Merge carry no end point or
                        // facility id. The casts fix which ExternalHl7Attributes constructor the
                        // nulls bind to.
                        interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["Auto_Instrument"],
                                                          "Auto_Instrument",
                                                          "Auto Instrument",
                                                          "HL7 interface for receiving information Instrument Manager",
                                                          bool.Parse(hl7Configurations.Single(x => x.Id.Key == "Interface_Auto_Instrument_IsActive").Value),
                                                          false, //No export ability
                                                          new ExternalHl7Attributes((VbecsEndPoint)null,(string)null),
                                                          new byte[0]));
                    }
                    else if (hl7Interface.Name == "Patient_Update")
                    {
                        interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["Patient_Update"],
                                                          "Patient_Update",
                                                          "Patient Update",
                                                          null,
                                                          bool.Parse(hl7Configurations.Single(x => x.Id.Key == "Interface_Patient_Update_IsActive").Value),
                                                          true,
                                                          new ExternalHl7Attributes((VbecsEndPoint)null,(string)null),
                                                          new byte[0]));
                    }
                    else if (hl7Interface.Name == "Patient_Merge")
                    {
                        interfaces.Add(new InterfaceAdmin(_interfacingIdLookup["Patient_Merge"],
                                                          "Patient_Merge",
                                                          "Patient Merge",
                                                          null,
                                                          bool.Parse(hl7Configurations.Single(x => x.Id.Key == "Interface_Patient_Merge_IsActive").Value),
                                                          true,
                                                          new ExternalHl7Attributes((VbecsEndPoint)null,(string)null),
                                                          new byte[0]));
                    }
                });

            return interfaces;
        }

        /// <summary>
        /// The environment flag controls only the display labels of the two services. The end
        /// points and HL7 settings are read the same way in every environment.
        /// </summary>
        public IList<Service> GetServices()
        {
            // Load HL7 settings
            var hl7Settings = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Hl7Service);
            // Load VistALink Settings
            var vistaLinkSettings = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.VistALinkService);

            // Only an exact, case-sensitive "P" counts as production. Any other value, such as "T"
            // or "p", produces the Test labels below.
            var prodEnv = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs).Single(x => x.Id.Key == "VbecsEnvironmentType").Value == "P";

            var services = new List<Service>();

            // The VistALink service end point is read from the VBECS_EndPoint key of the
            // VistALinkService configuration. The HL7 service below reads the same key from its
            // own configuration set, so the two services can point at different end points.
            services.Add(new VistALinkService(_interfacingIdLookup[ApplicationNames.VistALinkService],
                                              ApplicationNames.VistALinkService,
                                              "VBECS VistALink Service",
                                              prodEnv ? "VBECS Prod VistALink Listener" : "VBECS Test VistALink Listener",
                                              _endPointRepository.GetById(int.Parse(vistaLinkSettings.Single(x => x.Id.Key == "VBECS_EndPoint").Value)),
                                              new byte[0]));

            // The acknowledgement timeout and retransmission count are parsed with int.Parse, so a
            // blank or non-numeric setting throws FormatException.
            services.Add(new Hl7Service(_interfacingIdLookup[ApplicationNames.Hl7Service],
                                        ApplicationNames.Hl7Service,
                                        "VBECS HL7 Service",
                                        prodEnv ? "VBECS Prod HL7 Listener" : "VBECS Test HL7 Listener",
                                        _endPointRepository.GetById(int.Parse(hl7Settings.Single(x => x.Id.Key == "VBECS_EndPoint").Value)),
                                        new byte[0],
                                        hl7Settings.Single(x => x.Id.Key == "VBECS_EmailAlertAddress").Value,
                                        int.Parse(hl7Settings.Single(x => x.Id.Key == "VBECS_AckTimeout").Value),
                                        int.Parse(hl7Settings.Single(x => x.Id.Key == "VBECS_ReTransmitAttempts").Value)));

            return services;
        }

        /// <summary>
        /// Produces identifier-to-end-point-id pairs without loading the end points themselves. For
        /// example, a row with InterfaceName "CPRS" and EndPointId 5 adds the CPRS GUID mapped to
        /// 5. Dictionary.Add throws ArgumentException if any GUID would be added twice.
        /// </summary>
        internal IDictionary<Guid,int> getInterfaceToEndPointIdMapping()
        {
            IDictionary<Guid, int> endPointIds = new Dictionary<Guid, int>();


            foreach (DataRow dr in StoredProcedure.GetDataTable("dbo.spHL7GetInterface", new System.Data.SqlClient.SqlParameter[] { }).Rows)
            {
                // Every row's InterfaceName must be a key of _interfacingIdLookup. Otherwise the
                // indexer throws and no mapping is returned.
                endPointIds.Add(_interfacingIdLookup[StDbNullConvert.ToString(dr["InterfaceName"])], StDbNullConvert.ToInt32(dr["EndPointId"]));
            }

            var vbecsConfigurations = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Vbecs);
            var vistaLinkConfigurations = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.VistALinkService);
            var hl7Configurations = _globalConfigurationRepository.GetByApplicationName(ApplicationNames.Hl7Service);

            // The three configuration-based entries are added after the database rows. They cover
            // the VistALink interface and the two listener services, which get their end points
            // from settings rather than from the stored procedure.
            endPointIds.Add(_interfacingIdLookup["VistALink"], int.Parse(vbecsConfigurations.Single(x => x.Id.Key == "Interface_Vista_EndPoint").Value));

            endPointIds.Add(_interfacingIdLookup[ApplicationNames.VistALinkService], int.Parse(vistaLinkConfigurations.Single(x => x.Id.Key == "VBECS_EndPoint").Value));

            endPointIds.Add(_interfacingIdLookup[ApplicationNames.Hl7Service], int.Parse(hl7Configurations.Single(x => x.Id.Key == "VBECS_EndPoint").Value));


            return endPointIds;
        }


        /// <summary>
        /// The stored procedure runs when the sequence is first enumerated, not when this method is
        /// called, and it runs again on each new enumeration.
        /// </summary>
        private IEnumerable<Hl7Interface> get_hl7_interfaces()
        {
            foreach (DataRow dr in StoredProcedure.GetDataTable("dbo.spHL7GetInterface", new System.Data.SqlClient.SqlParameter[] { }).Rows)
            {
                yield return load(dr);
            }
        }

        private Hl7Interface get_hl7_interface_by_id(int id)
        {
            System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[] {
				new System.Data.SqlClient.SqlParameter("@InterfaceId", SqlDbType.Int)};
            parameters[0].Value = id;
            return load(StoredProcedure.GetSingleDataRow("dbo.spHL7GetInterface", parameters));
        }

        /// <summary>
        /// Copies one row into an Hl7Interface through the StDbNullConvert helpers. VbecsFacilityId
        /// is set to the constant "VBECS" whatever the row holds, and the two purge day counts are
        /// narrowed to bytes.
        /// </summary>
        private static Hl7Interface load(DataRow dtRow)
        {
            if (dtRow == null) throw new InvalidOperationException("Interface record was not found");

            return new Hl7Interface
            {
                Id = StDbNullConvert.ToInt32(dtRow["InterfaceId"]),
                Name = StDbNullConvert.ToString(dtRow["InterfaceName"]),
                InterfaceEndPointId = StDbNullConvert.ToInt32(dtRow["EndPointId"]),
                FieldSeparator = StDbNullConvert.ToString(dtRow["FieldSeparator"]),
                EncodingCharacters = StDbNullConvert.ToCharArray(dtRow["EncodingCharacters"]),
                InterfaceApplicationId = StDbNullConvert.ToString(dtRow["InterfaceApplicationId"]),
                VbecsApplicationId = StDbNullConvert.ToString(dtRow["VbecsApplicationId"]),
                ProcessingId = StDbNullConvert.ToChar(dtRow["ProcessingId"]),
                VersionId = StDbNullConvert.ToString(dtRow["VersionId"]),
                ApplicationAckType = StDbNullConvert.ToString(dtRow["ApplicationAckType"]),
                VbecsFacilityId = "VBECS",
                PurgeSuccessfulMessagesDays = StDbNullConvert.ToByte(dtRow["PurgeSuccessfulMessage"]),
                PurgeUnSuccessfulMessagesDays = StDbNullConvert.ToByte(dtRow["PurgeUnSuccessfulMessage"]),
                LogEvents = StDbNullConvert.ToBool(dtRow["LogEventsIndicator"], false)
            };
        }

    }
}
