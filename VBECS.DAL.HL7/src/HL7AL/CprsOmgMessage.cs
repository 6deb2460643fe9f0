/*
 * Reads and writes the database rows behind an incoming CPRS order message, always through named
 * stored procedures. Lookup methods put one value, or the first row of a table, into SqlParameters
 * and return the first result table. The write methods return -1 when their main input table is
 * empty; otherwise they hand procedure names with their tables to one TransactionalGetValue call.
 * UpdateVistaPatientOrder builds two parallel lists, procedure names and tables. For a patient
 * already stored it also lets DeterminePatientUpdateNeeds append a patient-change record and a
 * patient update when the order's demographics differ from the stored patient.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Reflection;
using renrelio;
using renrelio.vbecs.Common;

namespace renrelio.vbecs.DAL.HL7AL {

    /// <summary>
    /// All members are static except CancelPatientOrder, which needs an instance; the public
    /// constructor sets up no state.
    /// </summary>
    public class CprsOmgMessage {
                private const string LAST_UPDATE_USER_PARAMETER_NAME = "@LastUpdateUser";
				private const string LAST_UPDATE_USER_PARAMETER_VALUE = "CPRS";
				/// <summary>
				/// Last-update user written on both patient change rows when the incoming patient
				/// row carries no non-empty LastUpdateUser of its own.
				/// </summary>
				private const string LAST_UPDATE_USER_VALUE = "VAFC PIMS (New Order)";
				private const string LAST_UPDATE_FUNCTION_PARAMETER_NAME = "@LastUpdateFunctionId";
				/// <summary>
				/// Logger for this type; every error caught in the lookup methods goes to it and to
				/// EventsLogger before being wrapped and rethrown.
				/// </summary>
				private static readonly global::VBECS.Shared.AppServices.ILogger Logger = global::VBECS.Shared.AppServices.LogManager.Instance().LoggerLocator.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	            private static readonly global::VBECS.Shared.AppServices.ILogger EventsLogger = global::VBECS.Shared.AppServices.LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");

		public CprsOmgMessage(){ }


        /// <summary>
        /// Returns the first result table of the ordered-test lookup for one CPRS order number, or
        /// a DataAccessLayerException after logging to both loggers.
        /// </summary>
        public static DataTable GetOrderedTestbyCPRSOrderNumber(string cprsOrderNumber)
        {
            DataSet dataSet;
	        // The order number is sent as VarChar with no size set, so the provider takes the
	        // length from the value itself.
	        SqlParameter[] parms = {new SqlParameter("@CprsOrderNumber", SqlDbType.VarChar)};
            parms[0].Value = cprsOrderNumber;

			try {
				dataSet = StoredProcedure.GetData("dbo.spGetOrderedTestbyCprsOrderNumber", parms);
			}
			catch (SqlException sqlex) {
				// Database errors get the data-retrieve message. The exception thrown here is not
				// caught by the general catch below, because sibling catch clauses never handle
				// each other's exceptions.
				Logger.Error(sqlex);
				EventsLogger.Error(sqlex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.DataRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), sqlex.Message, sqlex).ResString);
			}
			catch (Exception ex) {
				// Any non-SQL failure inside the try gets the system-retrieve message instead,
				// again with the original exception passed to the message builder.
				Logger.Error(ex);
				EventsLogger.Error(ex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.SystemRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), ex.Message, ex).ResString);
			}

            // Read outside the try, so a call that returns no tables raises an unwrapped
            // IndexOutOfRangeException here rather than a DataAccessLayerException.
            return dataSet.Tables[0];
        }


        public static DataTable GetOrderableTestIdOrComponentClassIdFromCprsOrderableItemId(int cprsOrderableItemID)
        {
	        SqlParameter[] parms = {new SqlParameter("@CprsOrderableItemID", SqlDbType.Int)};
            parms[0].Value = cprsOrderableItemID;

			try {
				// Here the Tables[0] read sits inside the try, so a missing result table is logged
				// and wrapped like any other error.
				return StoredProcedure.GetData("dbo.spGetOrderableTestIDOrComponentClassIDFromCPRSOrderableItemID", parms).Tables[0];
			}
			catch (SqlException sqlex) {
				Logger.Error(sqlex);
				EventsLogger.Error(sqlex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.DataRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), sqlex.Message, sqlex).ResString);
			}
			catch (Exception ex) {
				Logger.Error(ex);
				EventsLogger.Error(ex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.SystemRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), ex.Message, ex).ResString);
			}
        }


        /// <summary>
        /// Same shape as the ordered-test lookup, run against the component procedure, including
        /// the unwrapped Tables[0] read after the try.
        /// </summary>
        public static DataTable GetOrderedComponentbyCPRSOrderNumber(string cprsOrderNumber)
        {
            DataSet dataSet;
	        SqlParameter[] parms = {new SqlParameter("@CprsOrderNumber", SqlDbType.VarChar)};
            parms[0].Value = cprsOrderNumber;

			try {
				dataSet = StoredProcedure.GetData("dbo.spGetOrderedComponentbyCprsOrderNumber", parms);
			}
			catch (SqlException sqlex) {
				Logger.Error(sqlex);
				EventsLogger.Error(sqlex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.DataRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), sqlex.Message, sqlex).ResString);
			}
			catch (Exception ex) {
				Logger.Error(ex);
				EventsLogger.Error(ex);
				throw new DataAccessLayerException(StrRes.SysErrMsg.Common.SystemRetrieveError(Utility.ParseStringwithSpaces(MethodBase.GetCurrentMethod().Name), ex.Message, ex).ResString);
			}

            return dataSet.Tables[0];
        }


        public static DataTable GetPatientOrderbyOrderGroupNumber(string orderGroupNumber)
        {
	        SqlParameter[] parms = {new SqlParameter("@OrderGroupNumber", SqlDbType.VarChar)};
            parms[0].Value = orderGroupNumber;

            // No try/catch here or in the next two methods: SQL and other errors reach the caller
            // unlogged and unwrapped.
            return StoredProcedure.GetData("dbo.spHL7GetPatientOrderbyOrderGroupNumber", parms).Tables[0];
        }


        public static DataTable GetHl7Patient(string patientICN, string vistaPatientID)
        {
	        // UpdateVistaPatientOrder and DeterminePatientUpdateNeeds pass null for the ICN and
	        // look the patient up by VistA id alone.
	        SqlParameter[] parms = {
	                               	new SqlParameter("@PatientICN", SqlDbType.VarChar),
	                               	new SqlParameter("@VistaPatientID", SqlDbType.VarChar)
	                               };
            parms[0].Value = patientICN;
            parms[1].Value = vistaPatientID;

            return StoredProcedure.GetData("dbo.spHL7GetPatient", parms).Tables[0];
        }


        public static DataTable GetHl7PatientTreatment(DataTable patientTreatment)
        {
	        SqlParameter[] parms = {
	                               	new SqlParameter("@PatientGUID", SqlDbType.UniqueIdentifier),
	                               	new SqlParameter("@PatientTreatingFacility", SqlDbType.VarChar),
	                               	new SqlParameter("@PatientLocation", SqlDbType.VarChar),
	                               	new SqlParameter("@PatientRoomBed", SqlDbType.VarChar),
	                               	new SqlParameter("@InPatientIndicator", SqlDbType.Bit),
	                               	new SqlParameter("@PatientAdmittingDiagnosis", SqlDbType.VarChar)
	                               };
            // Only the first row is read; an empty table throws IndexOutOfRangeException before
            // any database call, and extra rows are ignored.
            parms[0].Value = patientTreatment.Rows[0]["PatientGuid"];
            parms[1].Value = patientTreatment.Rows[0]["PatientTreatingFacility"];
            parms[2].Value = patientTreatment.Rows[0]["PatientLocation"];
            parms[3].Value = patientTreatment.Rows[0]["PatientRoomBed"];
            parms[4].Value = patientTreatment.Rows[0]["InPatientIndicator"];
            parms[5].Value = patientTreatment.Rows[0]["PatientAdmittingDiagnosis"];

            return StoredProcedure.GetData("dbo.spHL7GetPatientTreatment", parms).Tables[0];
        }


        /// <summary>
        /// Cancels a new patient order.
        /// </summary>
        /// <param name="dtTest"></param>
        /// <returns></returns>
        public int CancelPatientOrder(DataTable dtTest)
        {
            // An empty table short-circuits to -1 without touching the database.
            if (dtTest.Rows.Count > 0)
            {
                string storedProcName;
                // The presence of a ComponentClassId column, not its values, decides between the
                // component and the test procedure.
                if (dtTest.Columns.Contains("ComponentClassId"))
                {
                    storedProcName = "dbo.spHL7UpdateOrderedComponent"; 
                }
                else
                {
                    storedProcName = "dbo.spHL7UpdateOrderedTest"; 
                }
                return new StoredProcedure().TransactionalGetValue(storedProcName, dtTest);
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// Updates a new patient order.
        /// </summary>
        /// <param name="dtPatient"></param>
        /// <param name="drPatient"></param>
        /// <param name="dtPatientTreatment"></param>
        /// <param name="dtPatientOrder"></param>
        /// <param name="dtTest"></param>
        /// <returns></returns>
        public static int UpdateVistaPatientOrder(DataTable dtPatient, 
											 DataRow drPatient,
                                             DataTable dtPatientTreatment,
                                             DataTable dtPatientOrder,
                                             DataTable dtTest)
        {
            // Parallel lists: every branch below keeps the name count equal to the table count.
            // For example, the treatment branch adds two names and three tables, and the ordered
            // test or component procedure added after the branches makes it three and three.
            ArrayList storedProcNames = new ArrayList();
            ArrayList tables = new ArrayList();

			// Get the patient row from VBECS.  We need to know if we should call the insert or update.
            DataTable vbecsPatientData = GetHl7Patient(null, drPatient["VistaPatientId"].ToString());
		    // An empty lookup result decides both whether spHL7InsertPatient and dtPatient are
		    // added and whether DeterminePatientUpdateNeeds runs at the end.
		    bool processAsNewPatient = vbecsPatientData.Rows.Count == 0;

            if (dtTest.Rows.Count > 0)
            {
                // Branches are tried from widest to narrowest input: patient rows, then treatment
                // rows, then order rows, then the tests alone; only the first match runs.
                if(dtPatient.Rows.Count>0)
                {
					// Only the next statement depends on this test, so for a stored patient the
					// names start at spHL7InsertPatientTreatment; dtPatient is skipped the same
					// way below, keeping the lists aligned.
					if(processAsNewPatient)
                    storedProcNames.Add("dbo.spHL7InsertPatient");                    
                    storedProcNames.Add("dbo.spHL7InsertPatientTreatment");                      
                    storedProcNames.Add("dbo.spHL7UpdatePatientOrder");
					if(processAsNewPatient)
                    tables.Add(dtPatient);
                    tables.Add(dtPatientTreatment);
                    tables.Add(dtPatientOrder);
                    tables.Add(dtTest);
                }
                else if(dtPatientTreatment.Rows.Count>0)
                {                                        
                    storedProcNames.Add("dbo.spHL7InsertPatientTreatment");                      
                    storedProcNames.Add("dbo.spHL7UpdatePatientOrder");
                    tables.Add(dtPatientTreatment);
                    tables.Add(dtPatientOrder);
                    tables.Add(dtTest);                   
                }
                else if(dtPatientOrder.Rows.Count>0)
                { 
                    storedProcNames.Add("dbo.spHL7UpdatePatientOrder");                    
                    tables.Add(dtPatientOrder);
                    tables.Add(dtTest);
                }
                else if (dtTest.Columns.Contains("ComponentClassId"))
                {
                    tables.Add(dtTest); 
                }
                else
                {
                    tables.Add(dtTest); 
                }

                // Added last among the order steps so it pairs with dtTest, which every branch
                // adds last.
                if(dtTest.Columns.Contains("ComponentClassId"))
                {
                    storedProcNames.Add("dbo.spHL7UpdateOrderedComponent");
                }
                else
                {
                    storedProcNames.Add("dbo.spHL7UpdateOrderedTest");
                }
   
				// For a stored patient the demographic steps are appended after all order steps,
				// in the same two lists.
				if (!processAsNewPatient) {
					DeterminePatientUpdateNeeds(drPatient, ref storedProcNames, ref tables);
				}

                // Every collected procedure goes to one TransactionalGetValue call on the VBECS
                // SQL Server connection, and its int result is returned unchanged.
                return new StoredProcedure(ConnectionType.VbecsSQLServerDB).TransactionalGetValue(storedProcNames, tables);
            }
            else
            {
                return -1;
            }
        }

	    /// <summary>
	    /// Compares demographics in the incoming CPRS patient row with the stored VBECS patient
	    /// and, when any differ, appends spHL7InsertPatientChange and spHL7UpdatePatient with
	    /// one-row tables holding the from and to values and the new values. The row must have
	    /// every column read below, and a stored patient must exist for its VistA id. When nothing
	    /// differs, the lists are left as they were.
	    /// </summary>
	    internal static void DeterminePatientUpdateNeeds(DataRow drCPRSNewOrderPatientInfo,
	                                                    ref ArrayList storedProcedureList,
	                                                    ref ArrayList updatedTableList)
	    {
		    // A null row adds nothing, so the caller sends only its order steps.
		    if (drCPRSNewOrderPatientInfo == null) return;

		    bool createPatientChange = false;
		    DataTable vbecsPatientData = GetHl7Patient(null, drCPRSNewOrderPatientInfo["VistaPatientId"].ToString());
		    // Rows[0] is read without a count check and throws IndexOutOfRangeException when no
		    // patient is stored for the VistA id.
		    DataRow vbecsPatientInfo = vbecsPatientData.Rows[0];


		    if (drCPRSNewOrderPatientInfo != null && vbecsPatientInfo != null) {
			    DataTable inboundPatientChangeTable = PatientChange.GetPatientChangeDataTable();
			    DataRow inboundPatientChangeRow = inboundPatientChangeTable.NewRow();

			    // The change row gets status code "P", a fresh GUID, and the stored patient's GUID
			    // as both its from and to patient.
			    inboundPatientChangeRow["PatientChangeStatusCode"] = "P";
			    inboundPatientChangeRow["PatientChangeGuid"] = Guid.NewGuid();
			    inboundPatientChangeRow["FromPatientGuid"] = vbecsPatientInfo["PatientGuid"];
			    inboundPatientChangeRow["ToPatientGuid"] = vbecsPatientInfo["PatientGuid"];

			    DataTable outboundPatientChangeTable = PatientChange.GetPatientUpdateDataTable();

			    // The update row is first filled from every column it shares with the incoming
			    // row. The checks below rewrite a field only when it differs, sometimes
			    // reformatted: the SSN without its P suffix, the date of birth as a short date
			    // string.
			    DataRow outboundPatientChangeRow = outboundPatientChangeTable.NewRow();

			    // Copy all columns that are the same in both tables.  The patientFunctions update stored procedure 
			    // is designed to be called by either HL7 or VBECS so it has more fields that the VBECS procedure has.
			    // Only copy the columns that the stored procedure will need.
			    foreach (DataColumn column in outboundPatientChangeTable.Columns) {
				    if (drCPRSNewOrderPatientInfo.Table.Columns.Contains(column.ColumnName)) {
					    outboundPatientChangeRow[column.ColumnName] = drCPRSNewOrderPatientInfo[column.ColumnName];
				    }
			    }

			    // ICN.
			    if (vbecsPatientInfo["PatientIcn"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientIcn"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientIcn"] = drCPRSNewOrderPatientInfo["PatientIcn"].ToString();
				    outboundPatientChangeRow["PatientIcn"] = drCPRSNewOrderPatientInfo["PatientIcn"].ToString();
				    inboundPatientChangeRow["FromPatientIcn"] = vbecsPatientInfo["PatientIcn"].ToString();
			    }
			    
			    // Check the first name.
			    if (drCPRSNewOrderPatientInfo["PatientFirstName"] == DBNull.Value) {
				    if (vbecsPatientInfo["PatientFirstName"] != DBNull.Value) {
					    createPatientChange = true;
					    inboundPatientChangeRow["ToPatientFirstName"] = null;
					    outboundPatientChangeRow["PatientFirstName"] = null;
					    inboundPatientChangeRow["FromPatientFirstName"] = vbecsPatientInfo["PatientFirstName"];
				    }
			    }
			    else if (vbecsPatientInfo["PatientFirstName"] == DBNull.Value) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientFirstName"] = drCPRSNewOrderPatientInfo["PatientFirstName"].ToString();
				    outboundPatientChangeRow["PatientFirstName"] = drCPRSNewOrderPatientInfo["PatientFirstName"];
				    inboundPatientChangeRow["FromPatientFirstName"] = null;
			    }
			    else if (vbecsPatientInfo["PatientFirstName"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientFirstName"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientFirstName"] = drCPRSNewOrderPatientInfo["PatientFirstName"].ToString();
				    outboundPatientChangeRow["PatientFirstName"] = drCPRSNewOrderPatientInfo["PatientFirstName"].ToString();
				    inboundPatientChangeRow["FromPatientFirstName"] = vbecsPatientInfo["PatientFirstName"].ToString();
			    }

			    // Last name.  This should never be null but just in case.
			    if (vbecsPatientInfo["PatientLastName"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientLastName"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientLastName"] = drCPRSNewOrderPatientInfo["PatientLastName"].ToString();
				    outboundPatientChangeRow["PatientLastName"] = drCPRSNewOrderPatientInfo["PatientLastName"].ToString();
				    inboundPatientChangeRow["FromPatientLastName"] = vbecsPatientInfo["PatientLastName"];

			    }

			    // Middle name.
			    if (drCPRSNewOrderPatientInfo["PatientMiddleName"] == DBNull.Value) {
				    if (vbecsPatientInfo["PatientMiddleName"] != DBNull.Value) {
					    createPatientChange = true;
					    inboundPatientChangeRow["ToPatientMIddleName"] = null;
					    outboundPatientChangeRow["PatientMiddleName"] = null;
					    inboundPatientChangeRow["FromPatientMIddleName"] = vbecsPatientInfo["PatientMiddleName"];
				    }
			    }
			    else if (vbecsPatientInfo["PatientMiddleName"] == DBNull.Value) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientMIddleName"] = drCPRSNewOrderPatientInfo["PatientMiddleName"].ToString();
				    outboundPatientChangeRow["PatientMiddleName"] = drCPRSNewOrderPatientInfo["PatientMiddleName"];
				    inboundPatientChangeRow["FromPatientMIddleName"] = null;
			    }
			    else if (vbecsPatientInfo["PatientMiddleName"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientMiddleName"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientMIddleName"] = drCPRSNewOrderPatientInfo["PatientMiddleName"].ToString();
				    outboundPatientChangeRow["PatientMiddleName"] = drCPRSNewOrderPatientInfo["PatientMiddleName"].ToString();
				    inboundPatientChangeRow["FromPatientMIddleName"] = vbecsPatientInfo["PatientMiddleName"].ToString();
			    }

			    // Name Suffix.
			    if (drCPRSNewOrderPatientInfo["PatientNameSuffix"] == DBNull.Value) {
				    if (vbecsPatientInfo["PatientNameSuffix"] != DBNull.Value) {
					    createPatientChange = true;
					    inboundPatientChangeRow["ToPatientNameSuffix"] = null;
					    outboundPatientChangeRow["PatientNameSuffix"] = null;
					    inboundPatientChangeRow["FromPatientNameSuffix"] = vbecsPatientInfo["PatientNameSuffix"];
				    }
			    }
			    else if (vbecsPatientInfo["PatientNameSuffix"] == DBNull.Value) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientNameSuffix"] = drCPRSNewOrderPatientInfo["PatientNameSuffix"].ToString();
				    outboundPatientChangeRow["PatientNameSuffix"] = drCPRSNewOrderPatientInfo["PatientNameSuffix"];
				    inboundPatientChangeRow["FromPatientNameSuffix"] = null;
			    }
			    else if (vbecsPatientInfo["PatientNameSuffix"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientNameSuffix"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientNameSuffix"] = drCPRSNewOrderPatientInfo["PatientNameSuffix"].ToString();
				    outboundPatientChangeRow["PatientNameSuffix"] = drCPRSNewOrderPatientInfo["PatientNameSuffix"].ToString();
				    inboundPatientChangeRow["FromPatientNameSuffix"] = vbecsPatientInfo["PatientNameSuffix"].ToString();
			    }

			    // Date of birth.
			    DateTime vbecsPatientDob = DateTime.MinValue;
			    DateTime cprsPatientDob = DateTime.MinValue;
			    if (vbecsPatientInfo["PatientDob"] != DBNull.Value) {
				    vbecsPatientDob = (DateTime) vbecsPatientInfo["PatientDob"];
			    }
			    if (drCPRSNewOrderPatientInfo["PatientDob"] != DBNull.Value) {
				    cprsPatientDob = (DateTime) drCPRSNewOrderPatientInfo["PatientDob"];
			    }

			    // A change is recorded only when CPRS supplies a date, so a CPRS null never clears
			    // a stored date. Comparing ToShortDateString in the current culture means 4 March
			    // at 14:00 and 4 March at midnight count as the same day.
			    if (drCPRSNewOrderPatientInfo["PatientDob"] != DBNull.Value && cprsPatientDob.ToShortDateString().Trim() != vbecsPatientDob.ToShortDateString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientDob"] = cprsPatientDob.ToShortDateString();
				    outboundPatientChangeRow["PatientDob"] = cprsPatientDob.ToShortDateString();
				    inboundPatientChangeRow["FromPatientDob"] = vbecsPatientDob.ToShortDateString();
				    // PatientDobCode is rewritten only with a changed date; otherwise the update
				    // row keeps whatever the column copy put there.
				    outboundPatientChangeRow["PatientDobCode"] = drCPRSNewOrderPatientInfo["PatientDobCode"].ToString();
			    }

			    // Social security number and pseudo SSN indicator.
			    if (vbecsPatientInfo["PatientSsn"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientSsn"].ToString().Trim()) {
				    createPatientChange = true;
				    // A trailing "P" marks a pseudo SSN: the value is stored with that last
				    // character removed and the indicator set to 1; otherwise the full value is
				    // stored with 0. EndsWith here is case-sensitive and runs on the untrimmed
				    // value.
				    if (drCPRSNewOrderPatientInfo["PatientSsn"].ToString().EndsWith("P")) {
					    inboundPatientChangeRow["ToSsnPseudoIndicator"] = 1;
					    outboundPatientChangeRow["SsnPseudoIndicator"] = 1;
					    inboundPatientChangeRow["ToPatientSsn"] = drCPRSNewOrderPatientInfo["PatientSsn"].ToString().Remove(drCPRSNewOrderPatientInfo["PatientSsn"].ToString().Length - 1, 1);
					    outboundPatientChangeRow["PatientSsn"] = drCPRSNewOrderPatientInfo["PatientSsn"].ToString().Remove(drCPRSNewOrderPatientInfo["PatientSsn"].ToString().Length - 1, 1);
				    }
				    else {
					    inboundPatientChangeRow["ToPatientSsn"] = drCPRSNewOrderPatientInfo["PatientSsn"].ToString();
					    outboundPatientChangeRow["PatientSsn"] = drCPRSNewOrderPatientInfo["PatientSsn"].ToString();
					    inboundPatientChangeRow["ToSsnPseudoIndicator"] = 0;
					    outboundPatientChangeRow["SsnPseudoIndicator"] = 0;
				    }
				    inboundPatientChangeRow["FromPatientSsn"] = vbecsPatientInfo["PatientSsn"].ToString();
				    // The stored indicator is copied as it is from the VBECS row into the from
				    // side.
				    inboundPatientChangeRow["FromSsnPseudoIndicator"] = vbecsPatientInfo["SsnPseudoIndicator"];
			    }

			    // Gender.
			    if (vbecsPatientInfo["PatientSexCode"].ToString().Trim() != drCPRSNewOrderPatientInfo["PatientSexCode"].ToString().Trim()) {
				    createPatientChange = true;
				    inboundPatientChangeRow["ToPatientSexCode"] = drCPRSNewOrderPatientInfo["PatientSexCode"].ToString();
				    outboundPatientChangeRow["PatientSexCode"] = drCPRSNewOrderPatientInfo["PatientSexCode"].ToString();
				    inboundPatientChangeRow["FromPatientSexCode"] = vbecsPatientInfo["PatientSexCode"].ToString();
			    }

			    // Nothing is added unless at least one field differed; then both rows get the same
			    // user and function id.
			    if (createPatientChange) {
				    string LastUpdateUser = LAST_UPDATE_USER_VALUE;
				    // The row's LastUpdateUser wins when non-empty; a DBNull value gives an empty
				    // string from ToString and so falls back to the default.
				    if (drCPRSNewOrderPatientInfo["LastUpdateUser"] != null && drCPRSNewOrderPatientInfo["LastUpdateUser"].ToString() != string.Empty) {
					    LastUpdateUser = drCPRSNewOrderPatientInfo["LastUpdateUser"].ToString();
				    }
				    outboundPatientChangeRow["LastUpdateUser"] = LastUpdateUser;
				    outboundPatientChangeRow["LastUpdateFunctionId"] = UpdateFunction.HL7NewCPRSOrder;

				    outboundPatientChangeTable.Rows.Add(outboundPatientChangeRow);

				    inboundPatientChangeRow["LastUpdateUser"] = LastUpdateUser;
				    inboundPatientChangeRow["LastUpdateFunctionId"] = UpdateFunction.HL7NewCPRSOrder;

				    inboundPatientChangeTable.Rows.Add(inboundPatientChangeRow);

				    // Change record first, then patient update, matched in the same order by the
				    // two table copies added below.
				    storedProcedureList.Add("dbo.spHL7InsertPatientChange");
				    storedProcedureList.Add("dbo.spHL7UpdatePatient");
				    // Copies are added, so the lists hold tables separate from the local ones
				    // built here.
				    updatedTableList.Add(inboundPatientChangeTable.Copy());
				    updatedTableList.Add(outboundPatientChangeTable.Copy());
			    }
		    }
		}

        public static int UpdatePatientPreviousResults(DataTable dtPatientTest)
        {
            // Same -1 rule for an empty table; otherwise the whole table goes to
            // spHL7UpdatePatientTest on the VBECS SQL Server connection.
            if (dtPatientTest.Rows.Count > 0)
            {
                return new StoredProcedure(ConnectionType.VbecsSQLServerDB).TransactionalGetValue("dbo.spHL7UpdatePatientTest", dtPatientTest);
            }
            else
            {
                return -1;
            }
        }


        /// <summary>  
        /// This function is used to set the orderTableName in the CommandDTO class depending on whether it is an order for test or order for component.  
        /// 1 - Test	 
        /// 2 - ANTIBODY	 
        /// 3 - PLAIN BLOOD PRODUCT	 
        /// 4 - MODIFIED BLOOD PRODUCT	 
        /// 5 - EXPANDED PLATELET PRODUCT	 
        /// 6 - POST INFUSIONAL TESTING	 
        /// 7 - ANTIBODY SCREENING	 
        /// 8 - ABO/Rh TESTING	 
        /// 9 - EITB	 
        /// 10 - DAT	 
        /// 11 - PRE INFUSIONAL TESTING     
        /// </summary>
        /// <returns >Order Table Name</returns>
        public static string GetOrderTableTypeID(string OrderType)
        {
            // Matching is exact and case-sensitive on the string, so "01" or " 1" fall to "ERROR",
            // as does null, which a C# string switch sends to default.
            switch(OrderType)
            {
                case "1":
                case "7":
                case "8":
                case "9":
                case "10":
                    return "test";
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                case "11":
				    return "comp";
                default:
                    return "ERROR";
            }
        }
    }
}
