using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using renrelio.vbecs.Common;
using renrelio.vbecs.DAL;
using renrelio.vbecs.DAL.HL7.OpenLibrary;

namespace renrelio.vbecs.DAL.HL7AL
{
    /// <summary>
    /// Every method and field of this class is static, so no instance is needed. The control-ID
    /// clock below is its only mutable state, and all threads that build messages share it.
    /// </summary>
    public sealed class VbecsBpsMessage
    {
        #region Constants

        /// <summary>
        /// Segment terminator, appended after the last field of each segment. HL7 separates
        /// segments with a carriage return, not a line feed.
        /// </summary>
        private const string CARRIAGE_RETURN = "\r";
        /// <summary>
        /// Written into MSH-9 as the message type and trigger event. The caret is written as a
        /// literal rather than taken from the interface's encoding characters, so this field splits
        /// correctly only when the component separator is '^'.
        /// </summary>
        private const string MESSAGE_TYPE = "BPS^O29";
        /// <summary>
        /// Message of the HL7Exception thrown by ConstructAndSendMessage when the message-log
        /// insert reports a non-zero result.
        /// </summary>
        private const string ERROR_SAVING_HL7 = "ERROR ENCOUNTERED PROCESSING REQUEST\n\n\n The code location and error description are as follows: HL7AL.VbecsBpsMessage.ConstructAndSendMessage(): Unable to save new HL7 message in the MessageLog table.";
        /// <summary>
        /// Message of the HL7Exception thrown by GetBloodUnitAndPatientDataForBce when the stored
        /// procedure does not return four tables with exactly one patient row.
        /// </summary>
        private const string ERROR_RETRIEVING_VBECS_DATA = "ERROR ENCOUNTERED PROCESSING REQUEST\n\n\n The code location and error description are as follows: HL7AL.VbecsBpsMessage.ConstructAndSendMessage(): Unable to retrieve blood unit and patient data from the database.";

        /// <summary>
        /// Text placed in the crossmatch OBX value, in place of the stored crossmatch result, when
        /// a message is built with electronicCrossmatch set.
        /// </summary>
        private const string ECM = "Compatible - Electronically Crossmatched";

        #endregion

        /// <summary>The time of the last message's control ID; each message takes a later one, so no two share an ID.</summary>
        private static DateTime _lastControlIdTime;
        /// <summary>
        /// Guards the read-compare-write of _lastControlIdTime, so two threads building messages in
        /// the same instant cannot both take the same time.
        /// </summary>
        private static readonly object ControlIdLock = new object();

        #region Methods

        #region BceCotsInterfaceActivationUpdate method

        /// <summary>
        /// Returns how many messages were queued. When isActive is true, it reads every
        /// unit/patient row from dbo.spGetBloodUnitAndPatientGuids and builds one message-log row
        /// per unit with status S or C (Updated) or I (Dispensed). It then inserts them all through
        /// a single TransactionalGetValue call. When isActive is false it does nothing and returns
        /// 0. It uses the private ConstructMessage overload with the interface object fetched here,
        /// so the interface's active flag is not consulted.
        /// </summary>
        public static int BceCotsInterfaceActivationUpdate(bool isActive)
        {
            int count = 0;
            if (isActive == true)
            {
                // This procedure takes no parameters. Its result must be exactly one table with
                // rows; an empty or differently shaped result leaves count at 0 and queues
                // nothing.
                DataSet eligibleUnits = StoredProcedure.GetData("dbo.spGetBloodUnitAndPatientGuids");
                if (eligibleUnits != null &&
                    eligibleUnits.Tables != null &&
                    eligibleUnits.Tables.Count == 1 &&
                    eligibleUnits.Tables[0].Rows != null &&
                    eligibleUnits.Tables[0].Rows.Count > 0)
                {
                    int rowCount = eligibleUnits.Tables[0].Rows.Count;
                    // spNames and parameterArrays are parallel lists: entry i of one names the
                    // procedure that consumes entry i of the other. Both are sized for every row,
                    // but skipped rows add nothing.
                    ArrayList spNames = new ArrayList(rowCount);
                    ArrayList parameterArrays = new ArrayList(rowCount);
                    // One interface object serves all rows, so its separators and identifiers are
                    // loaded once per batch.
                    HL7Interface bceInterface = new HL7Interface(InterfaceName.BCE_COTS.ToString());
                    for (int index = 0; index < rowCount; index++)
                    {
                        DataRow row = eligibleUnits.Tables[0].Rows[index];

                        // These are direct casts, so a DBNull in any of these Guid columns throws
                        // InvalidCastException. Because the insert runs only after the loop,
                        // nothing from this batch is queued in that case.
                        Guid bloodUnitGuid = (Guid)row["BloodUnitGuid"];
                        Guid patientGuid = (Guid)row["PatientGuid"];
                        Guid orderedComponentGuid = (Guid)row["OrderedComponentGuid"];

                        // ToString turns a DBNull location into an empty string instead of
                        // failing.
                        string issueToLocationName = row["IssueToLocationName"].ToString();

                        HL7BPDispenseStatus dispenseStatus = HL7BPDispenseStatus.Unknown;
                        // The string cast throws on a DBNull status code. C# string switches
                        // compare case-sensitively, so lowercase codes fall through to the default
                        // branch.
                        switch ((string)row["UnitStatusCode"])
                        {
                            case "S":
                            case "C":
                                dispenseStatus = HL7BPDispenseStatus.Updated;
                                break;
                            case "I":
                                dispenseStatus = HL7BPDispenseStatus.Dispensed;
                                break;
                            default:
                                // HL7 message will not be queued for processing.
                                break;
                        }

                        // Rows still at Unknown are skipped and not counted, so count equals the
                        // number of rows handed to the insert.
                        if (dispenseStatus != HL7BPDispenseStatus.Unknown)
                        {
                            spNames.Add("dbo.spHL7InsertMessageLog");
                            // Passing false means stored crossmatch results are reported, never
                            // the electronic-crossmatch text. An HL7Exception from data loading
                            // propagates out of this loop, and no row from the batch is inserted.
                            parameterArrays.Add(ConstructMessage(bceInterface, bloodUnitGuid, patientGuid, orderedComponentGuid, issueToLocationName, dispenseStatus, false));
                            count++;
                        }
                    }

                    // Both lists grow together. When no row was eligible, no insert call is made.
                    if (spNames.Count > 0 && parameterArrays.Count > 0)
                    {
                        StoredProcedure spQueueHL7Messages = new StoredProcedure();
                        // All queued inserts go through one call. The method's returned count
                        // reflects the messages built here, not a figure returned from this call.
                        spQueueHL7Messages.TransactionalGetValue(spNames, parameterArrays);
                    }
                }
            }
            return count;
        }

        #endregion

        #region ConstructMessage method

        /// <summary>
        /// Validates the Guids, then builds the message and returns its message-log row data
        /// (status Ready) without inserting it, so the caller owns the insert. When the interface
        /// is inactive it returns a new DataTable with no columns or rows, which callers can detect
        /// through Rows.Count. orderedComponentGuid is not checked for Guid.Empty.
        /// </summary>
        public static DataTable ConstructMessage(Guid bloodUnitGuid,
                                                 Guid patientGuid,
                                                 Guid orderedComponentGuid,
                                                 string issueToLocationName,
                                                 HL7BPDispenseStatus dispenseStatus,
                                                 bool electronicCrossmatch)
        {
			// Errors accumulate so one exception reports every bad argument. With both Guids
			// empty, the message reads "bloodUnitGuid is not valid and patientGuid is not valid".
			string errorMessage = string.Empty;
			if (bloodUnitGuid == Guid.Empty)
				errorMessage = "bloodUnitGuid is not valid";
			if (patientGuid == Guid.Empty)
				errorMessage += errorMessage == string.Empty ? "patientGuid is not valid" : " and patientGuid is not valid";
			if (errorMessage != string.Empty)
				throw new ArgumentException(errorMessage);

            // The interface object supplies the active flag checked next, plus the separators and
            // identifiers used by every segment builder.
            HL7Interface bceInterface = new HL7Interface(InterfaceName.BCE_COTS.ToString());

            if (bceInterface.InterfaceActiveIndicator == true)
            {
                string hl7Message = ConstructHL7BpsMessage(bceInterface, 
                                                            bloodUnitGuid,
                                                            patientGuid,
                                                            orderedComponentGuid,
                                                            issueToLocationName,
                                                            dispenseStatus,
                                                            electronicCrossmatch);

                // Converts the message text into the row shape the message log expects. Every path
                // in this class tags the row with UpdateFunction.ConstructAndSendBPS, whichever
                // entry point built it.
                return HL7MessageLog.GetMessageDataForMessageLogInsert(hl7Message,
                                                                       MessageStatus.Ready, 
                                                                       bceInterface,
                                                                       UpdateFunction.ConstructAndSendBPS);
            }
            else
            {
                return new DataTable();
            }
        }

        #endregion

        #region ConstructAndSendMessage method

        /// <summary>
        /// Performs the same validation and active check as the public ConstructMessage, but
        /// inserts the row itself and never uses the electronic-crossmatch text. With the interface
        /// inactive it returns silently, building and storing nothing. The stored row has status
        /// Ready.
        /// </summary>
        public static void ConstructAndSendMessage(Guid bloodUnitGuid,
                                                   Guid patientGuid,
                                                   Guid orderedComponentGuid,
                                                   string issueToLocationName,
                                                   HL7BPDispenseStatus dispenseStatus)
        {
            string errorMessage = string.Empty;
            if (bloodUnitGuid == Guid.Empty)
                errorMessage = "bloodUnitGuid is not valid";
            if (patientGuid == Guid.Empty)
                errorMessage += errorMessage == string.Empty ? "patientGuid is not valid" : " and patientGuid is not valid";
            if (errorMessage != string.Empty)
                throw new ArgumentException(errorMessage);

            HL7Interface bceInterface = new HL7Interface(InterfaceName.BCE_COTS.ToString());

            if (bceInterface.InterfaceActiveIndicator == true)
            {
                // Throws HL7Exception if the unit, patient and order data cannot be loaded; in
                // that case no insert is attempted.
                string hl7Message = ConstructHL7BpsMessage(bceInterface, 
                                                            bloodUnitGuid,
                                                            patientGuid,
                                                            orderedComponentGuid,
                                                            issueToLocationName,
                                                            dispenseStatus,
                                                            false);

                // InsertMessageLog's result is compared to 0, and any other value is treated as a
                // failed insert.
                int result = HL7MessageLog.InsertMessageLog(HL7MessageLog.GetMessageDataForMessageLogInsert(hl7Message,
                                                                                                            MessageStatus.Ready,
                                                                                                            bceInterface,
                                                                                                            UpdateFunction.ConstructAndSendBPS));
                // A non-zero result raises HL7Exception with ERROR_SAVING_HL7, so the caller
                // learns the message was not logged.
                if (result != 0)
                    throw new HL7Exception(ERROR_SAVING_HL7);
            }
        }

        /// <summary>
        /// Overload used by the batch path. The caller supplies the interface object, which is
        /// checked for null along with the Guids. The active flag is not consulted, so a message is
        /// built even when the interface is inactive.
        /// </summary>
        private static DataTable ConstructMessage(HL7Interface bceInterface,
                                                 Guid bloodUnitGuid,
                                                 Guid patientGuid,
                                                 Guid orderedComponentGuid,
                                                 string issueToLocationName,
                                                 HL7BPDispenseStatus dispenseStatus,
                                                 bool electronicCrossmatch)
        {
			// Errors accumulate as in the public overload. For example, a null interface plus an
			// empty patient Guid gives "bceInterface is not valid and patientGuid is not valid".
			string errorMessage = string.Empty;
			if (bceInterface == null)
				errorMessage = "bceInterface is not valid";
			if (bloodUnitGuid == Guid.Empty)
				errorMessage += errorMessage == string.Empty ? "bloodUnitGuid is not valid" : " and bloodUnitGuid is not valid";
			if (patientGuid == Guid.Empty)
				errorMessage += errorMessage == string.Empty ? "patientGuid is not valid" : " and patientGuid is not valid";
			if (errorMessage != string.Empty)
				throw new ArgumentException(errorMessage);

            string hl7Message = ConstructHL7BpsMessage(bceInterface, 
                                                        bloodUnitGuid,
                                                        patientGuid,
                                                        orderedComponentGuid,
                                                        issueToLocationName,
                                                        dispenseStatus,
                                                        electronicCrossmatch);

            return HL7MessageLog.GetMessageDataForMessageLogInsert(hl7Message,
                                                                   MessageStatus.Ready, 
                                                                   bceInterface,
                                                                   UpdateFunction.ConstructAndSendBPS);
        }

        #endregion

        #region ConstructHL7BpsMessage method

        /// <summary>
        /// Produces the complete message text in four steps. It loads the data, throwing
        /// HL7Exception if it is missing, then fetches the patient's current location. Next it
        /// reserves a distinct timestamp under the lock, and finally it appends the segments in
        /// fixed order. The same timestamp feeds MSH-7, MSH-10 and BPX-4, so those fields always
        /// agree within one message.
        /// </summary>
        private static string ConstructHL7BpsMessage(HL7Interface bceInterface, 
                                                      Guid bloodUnitGuid,
                                                      Guid patientGuid,
                                                      Guid orderedComponentGuid,
                                                      string issueToLocationName,
                                                      HL7BPDispenseStatus dispenseStatus,
                                                      bool electronicCrossmatch)
        {
            string messageTime = string.Empty;
            string messageControlId = string.Empty;

            // Position 1 of the encoding characters joins the transfusion requirements. In the
            // standard HL7 order (component, repetition, escape, subcomponent) that is the
            // repetition separator, so each requirement becomes one repetition.
            VbecsBpsMessageData vbecsBpsMessageData = GetBloodUnitAndPatientDataForBce(bloodUnitGuid, 
                                                                                       patientGuid,
                                                                                       orderedComponentGuid, 
                                                                                       issueToLocationName,
                                                                                       bceInterface.EncodingCharacters[1]);

            // Only the BPX builder reads this value, and it writes it out only for Dispensed
            // status.
            vbecsBpsMessageData.IssueToLocationName = issueToLocationName;

            // Supplies PV1 with the inpatient flag, location name, room-bed, Ien and division code
            // and name.
            PatientLocation patientLocation = PatientLocation.GetCurrentPatientLocation(patientGuid);

            // Uses local time, so the timestamps and the offset in MSH-7 follow the server's clock
            // and time zone.
            DateTime now = DateTime.Now;
            lock (ControlIdLock)
            {
                // The control ID counts ten-thousandths of a second: a message within the same one as the last takes the next.
                if (now.Ticks / 1000 <= _lastControlIdTime.Ticks / 1000)
                    now = _lastControlIdTime.AddTicks(1000);
                // Example: if the last ID was taken at 10:15:30.1234 and now reads 10:15:30.12345
                // or any earlier time, now becomes 10:15:30.1235, one ten-thousandth later. A
                // backward clock step is handled the same way, so IDs keep increasing.
                _lastControlIdTime = now;
            }
            // zzz yields an offset such as -05:00. Dropping the colon gives the HL7 form -0500,
            // which follows the 14-digit date and time.
            messageTime = now.ToString("yyyyMMddHHmmsszzz").Replace(":", "");
            // A single y gives the year within the century without a leading zero. ffff gives the
            // ten-thousandths of a second, the same unit the step above works in. MSH-10 prefixes
            // this value with VBECS.
            messageControlId = now.ToString("yMMddHHmmssffff");

            StringBuilder message = new StringBuilder();
            // Segments go in the order MSH, PID, PV1, ORC, BPO, BPX, then zero to four OBX. Each
            // builder ends its own segment with a carriage return, so none is added here.
            message.Append(BuildMshSegment(bceInterface, messageControlId, messageTime));
            message.Append(BuildPidSegment(bceInterface, vbecsBpsMessageData));
            message.Append(BuildPv1Segment(bceInterface, vbecsBpsMessageData, patientLocation));
            message.Append(BuildOrcSegment(bceInterface, vbecsBpsMessageData));
            message.Append(BuildBpoSegment(bceInterface, vbecsBpsMessageData));
            message.Append(BuildBpxSegment(bceInterface, vbecsBpsMessageData, dispenseStatus, messageTime));
            message.Append(BuildObxSegments(bceInterface, vbecsBpsMessageData, electronicCrossmatch));

            return message.ToString();
        }

        #endregion

        #region GetBloodUnitAndPatientDataForBce method

        /// <summary>
        /// Runs dbo.spGetBloodUnitAndPatientData with the three Guids and copies its four result
        /// tables into a VbecsBpsMessageData. Table 0 is the patient row (exactly one required),
        /// table 1 the unit, table 2 the order, and table 3 zero or more transfusion requirements.
        /// Any other shape throws HL7Exception, so the method never returns null. Tables 1 and 2
        /// are read at row 0 without a count check, so each must hold a row.
        /// </summary>
        private static VbecsBpsMessageData GetBloodUnitAndPatientDataForBce(Guid bloodUnitGuid,
                                                                            Guid patientGuid, 
                                                                            Guid orderedComponentGuid, 
                                                                            string issueToLocation, 
                                                                            char transfusionRequirementsSeparator)
        {
            VbecsBpsMessageData vbecsBpsMessageData = null;
            
            // The parameters go in the order patient, unit, ordered component. Values are assigned
            // by index below, so the two lists must stay in step.
            SqlParameter[] parameters = 
            {
                new SqlParameter("@patientguid", SqlDbType.UniqueIdentifier),
                new SqlParameter("@bloodunitguid", SqlDbType.UniqueIdentifier),
                new SqlParameter("@orderedcomponentguid", SqlDbType.UniqueIdentifier)
            };

            parameters[0].Value = patientGuid;
            parameters[1].Value = bloodUnitGuid;
            parameters[2].Value = orderedComponentGuid;

            DataSet dsOrderData = StoredProcedure.GetData("dbo.spGetBloodUnitAndPatientData", parameters);
            if ((dsOrderData != null) &&
                (dsOrderData.Tables != null) &&
                (dsOrderData.Tables.Count == 4) &&
                (dsOrderData.Tables[0].Rows != null) &&
                (dsOrderData.Tables[0].Rows.Count == 1))
            {
                string transfusionRequirements = string.Empty;

                // Table 3 may be empty. That leaves transfusionRequirements as an empty string,
                // and BPO-3 then holds only its leading component separator.
                int rowCount = (dsOrderData.Tables[3] != null) ? dsOrderData.Tables[3].Rows.Count : 0;
                if (rowCount > 0)
                {
                    DataTable transfusionRequirementsData = dsOrderData.Tables[3];

                    StringBuilder trBuilder = new StringBuilder();
                    ArrayList removeDuplicatesTrStrings = new ArrayList();
                    // Values are trimmed before the duplicate check, so "A" and " A " count as
                    // one. ArrayList.Contains compares case-sensitively, so "a" and "A" stay
                    // distinct. With rows A, " A ", B and separator '~', the builder holds "A~B~"
                    // before the trailing separator is removed.
                    for (int index = 0; index < rowCount; index++)
                    {
                        // Convert.ToString turns a DBNull requirement into an empty string. That
                        // empty value is deduplicated like any other and still gets a separator.
                        string tr = Convert.ToString(transfusionRequirementsData.Rows[index]["PatientTransfusionRequirement"]).Trim();
                        if (!removeDuplicatesTrStrings.Contains(tr))
                        {
                            trBuilder.Append(tr);
                            trBuilder.Append(transfusionRequirementsSeparator);

                            removeDuplicatesTrStrings.Add(tr);
                        }
                    }

                    // Strip off the final separator character.
                    int builderLength = trBuilder.Length;
                    if (builderLength > 0)
                        trBuilder.Remove(builderLength - 1, 1);

                    transfusionRequirements = trBuilder.ToString();
                }

                vbecsBpsMessageData = new VbecsBpsMessageData();
                // PatientSsn is carried as PatientNumber and written to PID-19. ToString on a
                // DBNull column yields an empty string, which is how missing values reach the
                // builders as empty fields. The OBX builder relies on the same empty strings to
                // omit segments.
                vbecsBpsMessageData.PatientNumber = dsOrderData.Tables[0].Rows[0]["PatientSsn"].ToString();
                vbecsBpsMessageData.VistaPatientId = dsOrderData.Tables[0].Rows[0]["VistaPatientId"].ToString();
                vbecsBpsMessageData.PatientIcn = dsOrderData.Tables[0].Rows[0]["PatientIcn"].ToString();
                vbecsBpsMessageData.PatientLastName = dsOrderData.Tables[0].Rows[0]["PatientLastName"].ToString();
                vbecsBpsMessageData.PatientFirstName = dsOrderData.Tables[0].Rows[0]["PatientFirstName"].ToString();
                vbecsBpsMessageData.PatientMiddleName = dsOrderData.Tables[0].Rows[0]["PatientMiddleName"].ToString();
                vbecsBpsMessageData.PatientNameSuffix = dsOrderData.Tables[0].Rows[0]["PatientNameSuffix"].ToString();
                // Date of birth and sex are checked for DBNull explicitly. The birth date is
                // reformatted by HL7DateFormat.ConvertDateTimeToHL7 first, so the data object
                // holds text ready for PID-7.
                vbecsBpsMessageData.PatientDob = !(dsOrderData.Tables[0].Rows[0].IsNull("PatientDob")) ? HL7DateFormat.ConvertDateTimeToHL7((DateTime)(dsOrderData.Tables[0].Rows[0]["PatientDob"])) : string.Empty;
                vbecsBpsMessageData.PatientSexCode = !(dsOrderData.Tables[0].Rows[0].IsNull("PatientSexCode")) ? dsOrderData.Tables[0].Rows[0]["PatientSexCode"].ToString() : string.Empty;
                vbecsBpsMessageData.PatientABO = dsOrderData.Tables[0].Rows[0]["PatientABO"].ToString();
                // Rh is upper-cased before it reaches the Rh OBX. ABO passes through as stored.
                vbecsBpsMessageData.PatientRh = dsOrderData.Tables[0].Rows[0]["PatientRh"].ToString().ToUpper();

                // The antibody screen text comes from the patient table. An empty value suppresses
                // the ASR OBX segment.
                vbecsBpsMessageData.AntibodyScreenResult = dsOrderData.Tables[0].Rows[0]["TestResultText"].ToString();

                // Stored as the Guid's default string form (hex digits with hyphens) and written
                // to BPX-17.
                vbecsBpsMessageData.BloodUnitGuid = bloodUnitGuid.ToString();
                vbecsBpsMessageData.DivisionCode = dsOrderData.Tables[1].Rows[0]["DivisionCode"].ToString();
                vbecsBpsMessageData.EyeReadableUnitId = dsOrderData.Tables[1].Rows[0]["EyeReadableUnitId"].ToString();
                vbecsBpsMessageData.ComponentClassId = dsOrderData.Tables[1].Rows[0]["ComponentClassId"].ToString();
                vbecsBpsMessageData.ComponentClassName = dsOrderData.Tables[1].Rows[0]["ComponentClassName"].ToString();
                // Product code and unit ABO/Rh are trimmed, dropping padding before they go into
                // BPX-6 and BPX-11.
                vbecsBpsMessageData.UnitProductCode = dsOrderData.Tables[1].Rows[0]["UnitProductCode"].ToString().Trim();

                // Unlike the other columns, this is a direct cast, so a DBNull expiration date
                // throws InvalidCastException instead of becoming an empty field.
                DateTime unitExpirationDate = (DateTime)dsOrderData.Tables[1].Rows[0]["UnitExpirationDate"];
                // DivisionCode is assigned above because it is passed into this time-zone
                // adjustment.
                vbecsBpsMessageData.UnitExpirationDate = VBECSDateTime.AddDivisionTimeZoneForHL7Messages(unitExpirationDate, vbecsBpsMessageData.DivisionCode);

                vbecsBpsMessageData.UnitAboRh = dsOrderData.Tables[1].Rows[0]["UnitAboRh"].ToString().Trim();

                // The order table supplies the specialty (PV1-10) and the quantity (BPO-4 and
                // BPX-14). It also supplies the CPRS order number (ORC-2), the ordering provider
                // (ORC-12) and the crossmatch result for the CMR OBX.
                vbecsBpsMessageData.TreatingSpecialtyCode = dsOrderData.Tables[2].Rows[0]["TreatingSpecialtyCode"].ToString();
                vbecsBpsMessageData.RequiredUnitQuantity = dsOrderData.Tables[2].Rows[0]["RequiredUnitQuantity"].ToString();
                vbecsBpsMessageData.CprsOrderNumber = dsOrderData.Tables[2].Rows[0]["CprsOrderNumber"].ToString();
                vbecsBpsMessageData.OrderingProviderId = dsOrderData.Tables[2].Rows[0]["OrderingProviderId"].ToString();
                vbecsBpsMessageData.OrderingProviderLastName = dsOrderData.Tables[2].Rows[0]["OrderingProviderLastName"].ToString();
                vbecsBpsMessageData.OrderingProviderFirstName = dsOrderData.Tables[2].Rows[0]["OrderingProviderFirstName"].ToString();
                vbecsBpsMessageData.OrderingProviderMiddleInitial = dsOrderData.Tables[2].Rows[0]["OrderingProviderMiddleInitial"].ToString();
                vbecsBpsMessageData.CrossmatchResult = dsOrderData.Tables[2].Rows[0]["CrossmatchResultText"].ToString();
                vbecsBpsMessageData.PatientTransfusionRequirements = transfusionRequirements;
            }
            else
            {
                // Thrown when the result is null, has other than four tables, or has zero or
                // several patient rows.
                throw new HL7Exception(ERROR_RETRIEVING_VBECS_DATA);
            }

            return vbecsBpsMessageData;
        }

        #endregion

        #region BuildXxxSegment methods

        /// <summary>
        /// The MSH segment name is followed directly by the field separator and the encoding
        /// characters, which HL7 counts as MSH-1 and MSH-2. VbecsApplicationId,
        /// InterfaceApplicationId and VersionId are trimmed without a null check, so they must be
        /// set. The two facility IDs may be null, in which case their fields stay empty. Fields 8,
        /// 13 and 14 are left empty by adjacent separators. AL in MSH-15 and MSH-16 requests both
        /// acknowledgment types always.
        /// </summary>
        private static string BuildMshSegment(HL7Interface bceInterface, string messageControlId, string messageTime)
        //#MSH methods
        {
            StringBuilder msh = new StringBuilder();
            msh.Append("MSH");                          //MSH-1.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-1.2
            msh.Append(bceInterface.EncodingCharacters);//mSH-2.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-2.2
            msh.Append(bceInterface.VbecsApplicationId.Trim());    //MSH-3.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-3.2
            if (bceInterface.VbecsFacilityId != null)
                msh.Append(bceInterface.VbecsFacilityId.Trim());        //MSH-4.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-4.2
            msh.Append(bceInterface.InterfaceApplicationId.Trim());    //MSH-5.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-5.2
            if (bceInterface.InterfaceFacilityId != null)
                msh.Append(bceInterface.InterfaceFacilityId.Trim());        //MSH-6.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-6.2
            // BPX-4 repeats this same timestamp string.
            msh.Append(messageTime);                    //MSH-7.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-7.2
            msh.Append(bceInterface.FieldSeparator);    //MSH-8.2
            msh.Append(MESSAGE_TYPE);                   //MSH-9.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-9.2
            // The control ID is VBECS plus the digits built in ConstructHL7BpsMessage. Those
            // digits differ between messages this class builds in the same process, thanks to the
            // shared clock.
            msh.Append("VBECS" + messageControlId);     //MSH-10.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-10.2
            msh.Append(bceInterface.ProcessingId);      //MSH-11.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-11.2
            msh.Append(bceInterface.VersionId.Trim());  //MSH-12.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-12.2
            msh.Append(bceInterface.FieldSeparator);    //MSH-13.2
            msh.Append(bceInterface.FieldSeparator);    //MSH-14.2
            msh.Append("AL");                           //MSH-15.1
            msh.Append(bceInterface.FieldSeparator);    //MSH-15.2   
            msh.Append("AL");                           //MSH-16.1
            // There is no trailing separator after MSH-16; the remaining empty fields are simply
            // omitted.
            msh.Append(CARRIAGE_RETURN);                //End of segment

            return msh.ToString();
        }

        /// <summary>
        /// The ICN and the VistA patient identifier fill the two fields after an empty PID-1. The
        /// name is written as last, first, middle, suffix, joined by EncodingCharacters[0],
        /// followed by date of birth in PID-7 and sex in PID-8. Ten empty fields come next, then
        /// PatientNumber in PID-19. Empty name parts keep their separators, so a missing middle
        /// name gives last^first^^suffix.
        /// </summary>
        private static string BuildPidSegment(HL7Interface bceInterface, VbecsBpsMessageData vbecsBpsMessageData)
        //#PID methods
        {
            StringBuilder pid = new StringBuilder();
            pid.Append("PID");                                          //PID-1.1
            pid.Append(bceInterface.FieldSeparator);                    //PID-1.2
            pid.Append(bceInterface.FieldSeparator);                    //PID-2.0
            pid.Append(vbecsBpsMessageData.PatientIcn);                 //PID-3
            pid.Append(bceInterface.FieldSeparator);                    //PID-3.1
            pid.Append(vbecsBpsMessageData.VistaPatientId);            //PID-4
            pid.Append(bceInterface.FieldSeparator);                    //PID-4.1
            pid.Append(bceInterface.FieldSeparator);                    //PID-5
            pid.Append(vbecsBpsMessageData.PatientLastName);           //PID-5.1
            pid.Append(bceInterface.EncodingCharacters[0]);             //PID-5.1
            pid.Append(vbecsBpsMessageData.PatientFirstName);          //PID-5.2
            pid.Append(bceInterface.EncodingCharacters[0]);             //PID-5.2
            pid.Append(vbecsBpsMessageData.PatientMiddleName);         //PID-5.3
            pid.Append(bceInterface.EncodingCharacters[0]);             //PID-5.3
            pid.Append(vbecsBpsMessageData.PatientNameSuffix);         //PID-5.4
            pid.Append(bceInterface.FieldSeparator);                    //PID-5.4
            pid.Append(bceInterface.FieldSeparator);                    //PID-6
            pid.Append(vbecsBpsMessageData.PatientDob);                //PID-7
            pid.Append(bceInterface.FieldSeparator);                    //PID-7.1
            pid.Append(vbecsBpsMessageData.PatientSexCode);            //PID-8
            pid.Append(bceInterface.FieldSeparator);                    //PID-8.1
            pid.Append(bceInterface.FieldSeparator);                    //PID-9
            pid.Append(bceInterface.FieldSeparator);                    //PID-10
            pid.Append(bceInterface.FieldSeparator);                    //PID-11
            pid.Append(bceInterface.FieldSeparator);                    //PID-12
            pid.Append(bceInterface.FieldSeparator);                    //PID-13
            pid.Append(bceInterface.FieldSeparator);                    //PID-14
            pid.Append(bceInterface.FieldSeparator);                    //PID-15
            pid.Append(bceInterface.FieldSeparator);                    //PID-16
            pid.Append(bceInterface.FieldSeparator);                    //PID-17
            pid.Append(bceInterface.FieldSeparator);                    //PID-18
            pid.Append(vbecsBpsMessageData.PatientNumber);             //PID-19.0
            pid.Append(CARRIAGE_RETURN);                                //End of segment

            return pid.ToString();
        }

        private static string BuildPv1Segment(HL7Interface bceInterface, VbecsBpsMessageData vbecsBpsMessageData, PatientLocation patientLocation)
        //#PV1 methods
        {
            StringBuilder pv1 = new StringBuilder();
            pv1.Append("PV1");                                          //PV1-1.1
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-1.2
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-2.0
            pv1.Append(patientLocation.InPatientIndicator ? "I" : "O"); //PV1-2.1
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-2.1
            pv1.Append(patientLocation.Name);                           //PV1-3.1
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.1
            pv1.Append(patientLocation.RoomBed);                        //PV1-3.2
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.2
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.3
            pv1.Append(patientLocation.Ien);                            //PV1-3.4
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.4
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.5
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.6
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.7
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.8
            pv1.Append(bceInterface.EncodingCharacters[0]);             //PV1-3.9
            pv1.Append(patientLocation.DivisionCode);                   //PV1-3.14.1
            pv1.Append(bceInterface.EncodingCharacters[3]);             //PV1-3.14.2
            pv1.Append(patientLocation.DivisionName);                   //PV1-3.14.2
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-2.1
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-4
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-5
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-6
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-7
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-8
            pv1.Append(bceInterface.FieldSeparator);                    //PV1-9
            pv1.Append(vbecsBpsMessageData.TreatingSpecialtyCode);     //PV1-10.0
            pv1.Append(CARRIAGE_RETURN);                                //End of segment

            return pv1.ToString();
        }

        /// <summary>
        /// ORC-1 carries order control SC. ORC-2 is the CPRS order number with OR as its second
        /// component. Nine empty fields follow, then the ordering provider in ORC-12 as
        /// id^last^first^middle initial. Four more empty fields come next, and the division code
        /// from the unit data fills ORC-17.
        /// </summary>
        private static string BuildOrcSegment(HL7Interface bceInterface, VbecsBpsMessageData vbecsBpsMessageData)
        //#ORC methods
        {
            StringBuilder orc = new StringBuilder();
            orc.Append("ORC");                                          //ORC-1.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-1.1
            orc.Append("SC");                                           //ORC-2.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-2.1
            orc.Append(vbecsBpsMessageData.CprsOrderNumber);           //ORC-2.0
            orc.Append(bceInterface.EncodingCharacters[0]);             //ORC-2.1
            orc.Append("OR");                                           //ORC-3.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-3.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-4.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-5.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-6.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-7.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-8.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-9.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-10.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-11.1
            orc.Append(bceInterface.FieldSeparator);                    //ORC-12.0
            orc.Append(vbecsBpsMessageData.OrderingProviderId);        //ORC-12.1
            orc.Append(bceInterface.EncodingCharacters[0]);             //ORC-12.1
            orc.Append(vbecsBpsMessageData.OrderingProviderLastName);  //ORC-12.2
            orc.Append(bceInterface.EncodingCharacters[0]);             //ORC-12.2
            orc.Append(vbecsBpsMessageData.OrderingProviderFirstName); //ORC-12.3
            orc.Append(bceInterface.EncodingCharacters[0]);             //ORC-12.3
            orc.Append(vbecsBpsMessageData.OrderingProviderMiddleInitial);//ORC-12.4
            orc.Append(bceInterface.FieldSeparator);                    //ORC-12.4
            orc.Append(bceInterface.FieldSeparator);                    //ORC-13.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-14.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-15.0
            orc.Append(bceInterface.FieldSeparator);                    //ORC-16.0
            orc.Append(vbecsBpsMessageData.DivisionCode);              //ORC-17.1.1
            orc.Append(CARRIAGE_RETURN);                                //End of segment

            return orc.ToString();
        }

        /// <summary>
        /// The set ID is fixed at 1, and BPO-2 holds the component class id^name. BPO-3 begins with
        /// an empty component followed by the joined transfusion requirements. BPO-4 holds the
        /// required unit quantity. With no requirements, BPO-3 holds just the component separator.
        /// </summary>
        private static string BuildBpoSegment(HL7Interface bceInterface, VbecsBpsMessageData vbecsBpsMessageData)
        //#BPO methods
        {
            StringBuilder bpo = new StringBuilder();
            bpo.Append("BPO");                                              //BPO-1.1
            bpo.Append(bceInterface.FieldSeparator);                        //BPO-1.2
            bpo.Append("1");                                                //BPO-1.1
            bpo.Append(bceInterface.FieldSeparator);                        //BPO-1.2
            bpo.Append(vbecsBpsMessageData.ComponentClassId);              //BPO-2.1
            bpo.Append(bceInterface.EncodingCharacters[0]);                 //BPO-2.1
            bpo.Append(vbecsBpsMessageData.ComponentClassName);            //BPO-2.2
            bpo.Append(bceInterface.FieldSeparator);                        //BPO-2.2
            bpo.Append(bceInterface.EncodingCharacters[0]);                 //BPO-3.1
            bpo.Append(vbecsBpsMessageData.PatientTransfusionRequirements);//BPO-3.0
            bpo.Append(bceInterface.FieldSeparator);                        //BPO-3.0
            bpo.Append(vbecsBpsMessageData.RequiredUnitQuantity);          //BPO-4.0
            bpo.Append(CARRIAGE_RETURN);                                    //End of segment

            return bpo.ToString();
        }

        /// <summary>
        /// The set ID is 1, and BPX-2 holds the status text from
        /// Utility.GetHL7BPDispenseStatusStringFromEnum. BPX-3 is P, BPX-4 the message time, and
        /// BPX-5 and BPX-6 the unit ID and product code. Four empty fields follow, then ABORH^unit
        /// ABO/Rh in BPX-11, one empty field, the expiration in BPX-13 and the quantity in BPX-14.
        /// Two more empty fields come next, and the unit Guid fills BPX-17.
        /// </summary>
        private static string BuildBpxSegment(HL7Interface bceInterface, 
                                              VbecsBpsMessageData vbecsBpsMessageData,
                                              HL7BPDispenseStatus dispenseStatus,
                                              string messageTime)
        //#BPX methods
        {
            StringBuilder bpx = new StringBuilder();
            bpx.Append("BPX");                                              //BPX-1.1
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-1.2
            bpx.Append("1");                                                //BPX-1.1
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-1.2
            bpx.Append(Utility.GetHL7BPDispenseStatusStringFromEnum(dispenseStatus));//BPX-2.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-2.1
            bpx.Append("P");                                                //BPX-3.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-3.1
            bpx.Append(messageTime);                                        //BPX-4.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-4.1
            bpx.Append(vbecsBpsMessageData.EyeReadableUnitId);             //BPX-5.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-5.1
            bpx.Append(vbecsBpsMessageData.UnitProductCode);               //BPX-6.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-6.1
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-7.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-8.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-9.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-10.0
            bpx.Append("ABORH");                                            //BPX-11.0
            bpx.Append(bceInterface.EncodingCharacters[0]);                 //BPX-11.2
            bpx.Append(vbecsBpsMessageData.UnitAboRh);                     //BPX-11.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-11.1
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-12.0
            bpx.Append(vbecsBpsMessageData.UnitExpirationDate);            //BPX-13.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-13.1
            bpx.Append(vbecsBpsMessageData.RequiredUnitQuantity);          //BPX-14.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-14.1
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-15.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-16.0
            bpx.Append(vbecsBpsMessageData.BloodUnitGuid);                 //BPX-17.0
            bpx.Append(bceInterface.FieldSeparator);                        //BPX-17.1

            // The separator before this point is always written, so non-dispensed messages end
            // with an empty BPX-18. Only Dispensed status fills it with the issue-to location,
            // which may itself be empty.
            if (dispenseStatus == HL7BPDispenseStatus.Dispensed)
            {
                bpx.Append(vbecsBpsMessageData.IssueToLocationName);       //BPX-18.0
            }
            bpx.Append(CARRIAGE_RETURN);                                    //End of segment

            return bpx.ToString();
        }

        /// <summary>
        /// Emits up to four OBX segments in the order crossmatch (CMR), antibody screen (ASR), ABO,
        /// Rh. Each has an empty set ID, value type CE, an empty OBX-4 and the result in OBX-5. A
        /// segment is left out when its value is empty, except that the crossmatch segment also
        /// appears when electronicCrossmatch is true. If none qualifies, the method returns an
        /// empty string and the message ends with BPX.
        /// </summary>
        private static string BuildObxSegments(HL7Interface bceInterface, 
                                               VbecsBpsMessageData vbecsBpsMessageData,
                                               bool electronicCrossmatch)
        //#OBX methods
        {
            StringBuilder obx = new StringBuilder();

            // The electronic-crossmatch flag forces this segment even when no crossmatch result is
            // stored. In that case the ECM text replaces any stored result.
            if (vbecsBpsMessageData.CrossmatchResult != string.Empty || electronicCrossmatch)
            {
                obx.Append("OBX");                                              //OBX-1.1
                obx.Append(bceInterface.FieldSeparator);                        //OBX-1.2
                obx.Append(bceInterface.FieldSeparator);                        //OBX-1.2
                obx.Append("CE");                                               //OBX-2.0
                obx.Append(bceInterface.FieldSeparator);                        //OBX-2.1
                obx.Append("CMR");                                              //OBX-3.0
                obx.Append(bceInterface.FieldSeparator);                        //OBX-3.1
                obx.Append(bceInterface.FieldSeparator);                        //OBX-3.1
                if (electronicCrossmatch)
                    obx.Append(ECM);                                            //OBX-5.0
                else
                    obx.Append(vbecsBpsMessageData.CrossmatchResult);              //OBX-5.0
                obx.Append(CARRIAGE_RETURN);                                    //End of segment
            }

            if (vbecsBpsMessageData.AntibodyScreenResult != string.Empty)
            {
                obx.Append("OBX");                                          //OBX-1.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append("CE");                                           //OBX-2.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-2.1
                obx.Append("ASR");                                          //OBX-3.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(vbecsBpsMessageData.AntibodyScreenResult);      //OBX-5.0
                obx.Append(CARRIAGE_RETURN);                                //End of segment
            }

            if (vbecsBpsMessageData.PatientABO != string.Empty)
            {
                obx.Append("OBX");                                          //OBX-1.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append("CE");                                           //OBX-2.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-2.1
                obx.Append("ABO");                                          //OBX-3.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(vbecsBpsMessageData.PatientABO);                //OBX-5.0
                obx.Append(CARRIAGE_RETURN);                                //End of segment
            }

            if (vbecsBpsMessageData.PatientRh != string.Empty)
            {
                obx.Append("OBX");                                          //OBX-1.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-1.1
                obx.Append("CE");                                           //OBX-2.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-2.1
                obx.Append("Rh");                                           //OBX-3.0
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(bceInterface.FieldSeparator);                    //OBX-3.1
                obx.Append(vbecsBpsMessageData.PatientRh);                 //OBX-5.0
                obx.Append(CARRIAGE_RETURN);                                //End of segment
            }

            return obx.ToString();
        }

        #endregion

        #endregion

        #region VbecsBpsMessageData class

        /// <summary>
        /// A private carrier, filled by GetBloodUnitAndPatientDataForBce, with IssueToLocationName
        /// set afterwards, and read by the segment builders. Every field is a string behind a plain
        /// property, so values arrive already formatted for HL7 and the builders append them
        /// unchanged.
        /// </summary>
        private sealed class VbecsBpsMessageData
        {
            private string _antibodyScreenResult;
            private string _bloodUnitGuid;
            private string _componentClassId;
            private string _componentClassName;
            private string _cprsOrderNumber;
            private string _crossmatchResult;
            private string _divisionCode;
            private string _eyeReadableUnitId;
            private string _issueToLocationName;
            private string _orderingProviderFirstName;
            private string _orderingProviderId;
            private string _orderingProviderLastName;
            private string _orderingProviderMiddleInitial;
            private string _patientABO;
            private string _patientDob;
            private string _patientFirstName;
            private string _patientGuid;
            private string _patientIcn;
            private string _patientLastName;
            private string _patientMiddleName;
            private string _patientNameSuffix;
            private string _patientRh;
            private string _patientSexCode;
            private string _patientNumber;
            private string _patientTransfusionRequirements;
            private string _requiredUnitQuantity;
            private string _treatingSpecialtyCode;
            private string _unitAboRh;
            private string _unitExpirationDate;
            private string _unitProductCode;
            private string _vistaPatientId;

            /// <summary>
            /// Antibody screen text. An empty value omits the ASR OBX.
            /// </summary>
            internal string AntibodyScreenResult
            {
                get { return _antibodyScreenResult; }
                set { _antibodyScreenResult = value; }
            }

            /// <summary>
            /// Unit Guid in string form, written to BPX-17.
            /// </summary>
            internal string BloodUnitGuid
            {
                get { return _bloodUnitGuid; }
                set { _bloodUnitGuid = value; }
            }

            internal string ComponentClassId
            {
                get { return _componentClassId; }
                set { _componentClassId = value; }
            }

            internal string ComponentClassName
            {
                get { return _componentClassName; }
                set { _componentClassName = value; }
            }

            /// <summary>
            /// CPRS order number, the first component of ORC-2.
            /// </summary>
            internal string CprsOrderNumber
            {
                get { return _cprsOrderNumber; }
                set { _cprsOrderNumber = value; }
            }

            /// <summary>
            /// Taken from the unit table. It drives the expiration time-zone adjustment and fills
            /// ORC-17; PV1 uses the location's own division code instead.
            /// </summary>
            internal string DivisionCode
            {
                get { return _divisionCode; }
                set { _divisionCode = value; }
            }

            /// <summary>
            /// Stored crossmatch text for the CMR OBX. It is replaced by the ECM constant when
            /// electronicCrossmatch is set.
            /// </summary>
            internal string CrossmatchResult
            {
                get { return _crossmatchResult; }
                set { _crossmatchResult = value; }
            }

            internal string EyeReadableUnitId
            {
                get { return _eyeReadableUnitId; }
                set { _eyeReadableUnitId = value; }
            }

            /// <summary>
            /// Set by ConstructHL7BpsMessage rather than the loader. It is written to BPX-18 only
            /// for Dispensed status.
            /// </summary>
            internal string IssueToLocationName
            {
                get { return _issueToLocationName; }
                set { _issueToLocationName = value; }
            }

            internal string OrderingProviderFirstName
            {
                get { return _orderingProviderFirstName; }
                set { _orderingProviderFirstName = value; }
            }

            internal string OrderingProviderId
            {
                get { return _orderingProviderId; }
                set { _orderingProviderId = value; }
            }

            internal string OrderingProviderLastName
            {
                get { return _orderingProviderLastName; }
                set { _orderingProviderLastName = value; }
            }

            internal string OrderingProviderMiddleInitial
            {
                get { return _orderingProviderMiddleInitial; }
                set { _orderingProviderMiddleInitial = value; }
            }

            internal string PatientABO
            {
                get { return _patientABO; }
                set { _patientABO = value; }
            }

            /// <summary>
            /// Already HL7-formatted by HL7DateFormat, or empty when the database value is null.
            /// </summary>
            internal string PatientDob
            {
                get { return _patientDob; }
                set { _patientDob = value; }
            }

            internal string PatientFirstName
            {
                get { return _patientFirstName; }
                set { _patientFirstName = value; }
            }

            internal string PatientGuid
            {
                get { return _patientGuid; }
                set { _patientGuid = value; }
            }

            internal string PatientIcn
            {
                get { return _patientIcn; }
                set { _patientIcn = value; }
            }

            internal string PatientLastName
            {
                get { return _patientLastName; }
                set { _patientLastName = value; }
            }

            internal string PatientMiddleName
            {
                get { return _patientMiddleName; }
                set { _patientMiddleName = value; }
            }

            internal string PatientNameSuffix
            {
                get { return _patientNameSuffix; }
                set { _patientNameSuffix = value; }
            }

            /// <summary>
            /// Upper-cased by the loader. An empty value omits the Rh OBX.
            /// </summary>
            internal string PatientRh
            {
                get { return _patientRh; }
                set { _patientRh = value; }
            }

            internal string PatientSexCode
            {
                get { return _patientSexCode; }
                set { _patientSexCode = value; }
            }

            /// <summary>
            /// Loaded from the PatientSsn column and written to PID-19.
            /// </summary>
            internal string PatientNumber
            {
                get { return _patientNumber; }
                set { _patientNumber = value; }
            }

            /// <summary>
            /// Deduplicated, trimmed requirements joined by the repetition separator, with no
            /// trailing separator. Empty when table 3 has no rows.
            /// </summary>
            internal string PatientTransfusionRequirements
            {
                get { return _patientTransfusionRequirements; }
                set { _patientTransfusionRequirements = value; }
            }

            /// <summary>
            /// Written twice, to BPO-4 and BPX-14.
            /// </summary>
            internal string RequiredUnitQuantity
            {
                get { return _requiredUnitQuantity; }
                set { _requiredUnitQuantity = value; }
            }

            internal string TreatingSpecialtyCode
            {
                get { return _treatingSpecialtyCode; }
                set { _treatingSpecialtyCode = value; }
            }

            /// <summary>
            /// Trimmed unit ABO/Rh, written after ABORH in BPX-11.
            /// </summary>
            internal string UnitAboRh
            {
                get { return _unitAboRh; }
                set { _unitAboRh = value; }
            }

            /// <summary>
            /// Expiration text after the division time-zone adjustment, written to BPX-13.
            /// </summary>
            internal string UnitExpirationDate
            {
                get { return _unitExpirationDate; }
                set { _unitExpirationDate = value; }
            }

            /// <summary>
            /// Trimmed product code for BPX-6.
            /// </summary>
            internal string UnitProductCode
            {
                get { return _unitProductCode; }
                set { _unitProductCode = value; }
            }

            internal string VistaPatientId
            {
                get { return _vistaPatientId; }
                set { _vistaPatientId = value; }
            }
        }

        #endregion
    }
}
