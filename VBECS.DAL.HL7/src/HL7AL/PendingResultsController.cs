/*
 * Turns an auto-instrument HL7 result message into pending blood unit or patient specimen test
 * rows and writes them through stored procedures. ProcessTestResults decides whether the message
 * targets a crossmatch, a blood unit or a specimen order, builds one PendingTest per non-comment
 * OBX segment, and passes them to ProcessPendingTestResults. That method resolves tech IDs, maps
 * test names to type IDs, normalizes result text through the static hashtable lookups, and fills
 * DataTables shaped for the insert procedures. Problems are collected as strings in an error list
 * rather than thrown, and the queued procedures run only when that list is empty. The lookup
 * tables are built on first use and shared by every call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using VBECS.Shared.AppServices;

using renrelio.vbecs.Common;
using renrelio.vbecs.DAL.HL7;
using renrelio.vbecs.DAL.HL7.OpenLibrary;
using renrelio.vbecs.DAL.HL7.OpenLibrary.Messages;

namespace renrelio.vbecs.DAL.HL7AL
{
  /// <summary>
  /// Holds only static members, so no state is kept between messages apart from the lazily built
  /// lookup hashtables. The nested PendingTest types carry each OBX result from parsing to the
  /// DataTable rows.
  /// </summary>
  public class PendingResultsController
  {
    /// <summary>
    /// Used only by SendLockingConflictEmail, to record mail that could not be sent.
    /// </summary>
    static readonly ILogger _eventsLogger = LogManager.Instance().LoggerLocator.GetLogger("SystemEvents");
    /// <summary>
    /// GetUserRecord rejects any tech ID shorter than this without querying the database; for
    /// example "ab" (length 2) fails and "abc" passes.
    /// </summary>
    static readonly int MIN_USER_ID_LENGTH = 3;
    private static Hashtable _testResultLookup;
    /// <summary>
    /// Maps raw reaction grades from the instrument to the stored result ID. A blank result becomes
    /// "X", and any other text not listed is unsupported. Hashtable compares string keys by ordinal
    /// equality, so matching is case-sensitive. ResultLookup and AntiD1AntiD2Compare both use it.
    /// </summary>
    private static Hashtable TestResultLookup
    {
      get
      {
        if (null == _testResultLookup)
        {
          _testResultLookup = new Hashtable();
          _testResultLookup.Add(string.Empty, "X");
          _testResultLookup.Add("X", "X");
          _testResultLookup.Add("1", "1");
          _testResultLookup.Add("2", "2");
          _testResultLookup.Add("3", "3");
          _testResultLookup.Add("4", "4");
          _testResultLookup.Add("0", "0");
        }
        return _testResultLookup;
      }
    }

    /// <summary>
    /// Maps interpretation words to short codes. For example "Positive", "Pos" and "P" all give
    /// "P", "Neg" gives "N", and ABO letters such as "AB" map to themselves. InterpResultLookup
    /// reads it, and that includes the Rh half that AboRhIterpProcessing splits off.
    /// </summary>
    private static Hashtable InterpLookup
    {
      get
      {
        if (null == _interpLookup)
        {
          _interpLookup = new Hashtable();
          _interpLookup.Add(string.Empty, "X");
          _interpLookup.Add("X", "X");
          _interpLookup.Add("P", "P");
          _interpLookup.Add("Pos", "P");
          _interpLookup.Add("Positive", "P");
          _interpLookup.Add("A", "A");
          _interpLookup.Add("B", "B");
          _interpLookup.Add("AB", "AB");
          _interpLookup.Add("O", "O");
          _interpLookup.Add("N", "N");
          _interpLookup.Add("Neg", "N");
          _interpLookup.Add("Negative", "N");
        }
        return _interpLookup;
      }
    }

    private static Hashtable _interpLookup;
    /// <summary>
    /// Reduces a graded antigen reaction to positive or negative: "1" to "4" give "P" and "0" gives
    /// "N". There is no blank or "X" entry, so those results fail AntigenLookup. The property name
    /// differs from the AntigenLookup method only in case.
    /// </summary>
    private static Hashtable AntigenLookUp
    {
      get
      {
        if (null == _antigenLookup)
        {
          _antigenLookup = new Hashtable();
          _antigenLookup.Add("1", "P");
          _antigenLookup.Add("2", "P");
          _antigenLookup.Add("3", "P");
          _antigenLookup.Add("4", "P");
          _antigenLookup.Add("0", "N");
        }
        return _antigenLookup;
      }
    }
    private static Hashtable _antigenLookup;

    /// <summary>
    /// Maps crossmatch interpretation words to "C", "I" or "X". XMInterpISHandling uses it on each
    /// Interp entry before the pair is combined through XMInterpCombinedLookup.
    /// </summary>
    private static Hashtable XMInterpLookup
    {
      get
      {
        if (null == _xminterpLookup)
        {
          _xminterpLookup = new Hashtable();
          _xminterpLookup.Add(string.Empty, "X");
          _xminterpLookup.Add("X", "X");
          _xminterpLookup.Add("C", "C");
          _xminterpLookup.Add("Comp", "C");
          _xminterpLookup.Add("Compatible", "C");
          _xminterpLookup.Add("I", "I");
          _xminterpLookup.Add("Incomp", "I");
          _xminterpLookup.Add("Incompatible", "I");
        }
        return _xminterpLookup;
      }
    }
    private static Hashtable _xminterpLookup;

    #region procedures

    /// <summary>
    /// Runs spHL7GetPendingBloodUnitTest and returns its first result table. The status enum is
    /// sent as its int value. Any failure is rethrown as DataAccessLayerException, with all four
    /// inputs in the message.
    /// </summary>
    public static DataTable GetPendingBloodUnitTest(string unitId, string divsionCode, PendingTestStatus pendingTestStatusId, int bloodTestTypeId)
    {
      //spHL7GetPendingBloodUnitTest
      DataSet ds;
      SqlParameter[] sqlParams =
      {
        new SqlParameter("@BloodUnitId", SqlDbType.NVarChar),
        new SqlParameter("@DivisionCode", SqlDbType.NVarChar),
        new SqlParameter("@PendingTestStatusId", SqlDbType.Int),
        new SqlParameter("@BloodTestTypeId", SqlDbType.Int),
      };

      // Each value is assigned by array position, so it must stay in step with the order of the
      // parameter declarations above.
      sqlParams[0].Value = unitId;
      sqlParams[1].Value = divsionCode;
      sqlParams[2].Value = (int)pendingTestStatusId;
      sqlParams[3].Value = bloodTestTypeId;

      try
      {
        ds = StoredProcedure.GetData("spHL7GetPendingBloodUnitTest", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: can't get pending blood unit test data from VBECS DB for UnitId: {0}, DivsionCode: {1}, PendingTestStatusId {2} and BloodTestTypId: {3}",
          unitId,
          divsionCode,
          pendingTestStatusId.ToString(),
          bloodTestTypeId);
        throw new DataAccessLayerException(message, ex);
      }
      // Indexes Tables[0] without a count check, unlike GetSpecimen. A result set is therefore
      // expected from the procedure.
      return ds.Tables[0];
    }

    /// <summary>
    /// The specimen counterpart of GetPendingBloodUnitTest, keyed by specimen UID.
    /// PendingSpecimenTestExists calls it with Pending status to detect results that are already
    /// waiting.
    /// </summary>
    public static DataTable GetPendingSpecimenTest(string specimenUid, string divsionCode, PendingTestStatus pendingTestStatusId, int bloodTestTypeId)
    {
      //spHL7GetPendingSpecimenTest
      DataSet ds;
      SqlParameter[] sqlParams =
      {
        new SqlParameter("@SpecimenUid", SqlDbType.NVarChar),
        new SqlParameter("@DivisionCode", SqlDbType.NVarChar),
        new SqlParameter("@PendingTestStatusId", SqlDbType.Int),
        new SqlParameter("@BloodTestTypeId", SqlDbType.Int),
      };

      sqlParams[0].Value = specimenUid;
      sqlParams[1].Value = divsionCode;
      sqlParams[2].Value = (int)pendingTestStatusId;
      sqlParams[3].Value = bloodTestTypeId;

      try
      {
        ds = StoredProcedure.GetData("spHL7GetPendingSpecimenTest", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: Internal error: can't get pending specimen test data from VBECS DB for SpecimenUid: {0}, DivsionCode: {1}, PendingTestStatusId {2} and BloodTestTypId: {3}",
          specimenUid,
          divsionCode,
          pendingTestStatusId,
          bloodTestTypeId);
        throw new DataAccessLayerException(message, ex);
      }
      return ds.Tables[0];
    }

    /// <summary>
    /// Looks up blood units by unit ID within a division. ProcessTestResults passes the OBR unit ID
    /// and the MSH receiving facility, and a non-empty result is what marks the message as a blood
    /// unit message.
    /// </summary>
    public static DataTable GetBloodUnit(string unitId, string divsionCode)
    {
      //spGetBloodUnitsByUnitId
      DataSet ds;
      SqlParameter[] sqlParams =
      {
        new SqlParameter("@unitId", SqlDbType.NVarChar),
        new SqlParameter("@divisioncode", SqlDbType.NVarChar)
      };

      sqlParams[0].Value = unitId;
      sqlParams[1].Value = divsionCode;

      try
      {
        ds = StoredProcedure.GetData("dbo.spGetBloodUnitsByUnitId", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: can't get blood unit data from VBECS DB for UnitId: {0}, DivsionCode: {1}.",
          unitId,
          divsionCode);
        throw new DataAccessLayerException(message, ex);
      }
      return ds.Tables[0];
    }

    /// <summary>
    /// Finds ordered tests for a specimen UID and panel name, optionally narrowed by one blood test
    /// name. ProcessTestResults passes an empty test name for the panel-level check.
    /// GetPendingSpecimenTests passes each OBX test type, so it can match one ordered test per
    /// result.
    /// </summary>
    public static DataTable GetSpecimen(string specimenUid, string testPanelName, string bloodTestName, string divisionCode)
    {
      //spHL7GetOrderedTestBySpecimenUIDAndTestName
      DataSet ds;
      SqlParameter[] sqlParams =
      {
        new SqlParameter("@SpecimenUid", SqlDbType.NVarChar),
        new SqlParameter("@TestPanelName", SqlDbType.NVarChar),
        new SqlParameter("@BloodTestName", SqlDbType.NVarChar),
        new SqlParameter("@divisioncode", SqlDbType.NVarChar)
      };

      sqlParams[0].Value = specimenUid;
      sqlParams[1].Value = testPanelName;
      // An empty or null test name is sent as a null parameter value rather than as an empty
      // string.
      sqlParams[2].Value = string.IsNullOrEmpty(bloodTestName) ? null : bloodTestName;
      sqlParams[3].Value = divisionCode;

      try
      {
        ds = StoredProcedure.GetData("spHL7GetOrderedTestBySpecimenUIDAndTestName", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: can't get specimen data from VBECS DB for UpecimenUid: {0}, TestPanelName: {1}.",
          specimenUid,
          testPanelName);
        throw new DataAccessLayerException(message, ex);
      }
      // Returns an empty table instead of indexing a missing result set, so callers can rely on
      // Rows.Count alone.
      if (null != ds && ds.Tables.Count > 0)
        return ds.Tables[0];
      else
        return new DataTable();
    }

    /// <summary>
    /// Fetches the crossmatch order rows that link this specimen to this unit. ProcessTestResults
    /// then uses these rows in place of the blood unit table when it builds the crossmatch tests.
    /// </summary>
    public static DataTable HL7GetXMBySpecimenUIDAndUnitID(string specimenUid, string bloodUnitId, string divisionCode)
    {
      //spHL7GetXMBySpecimenUIDAndUnitID
      DataSet ds;
      SqlParameter[] sqlParams =
      {
        new SqlParameter("@SpecimenUid", SqlDbType.NVarChar),
        new SqlParameter("@eyeReadableUnitId", SqlDbType.NVarChar),
        new SqlParameter("@divisioncode", SqlDbType.NVarChar)
      };

      sqlParams[0].Value = specimenUid;
      sqlParams[1].Value = bloodUnitId;
      sqlParams[2].Value = divisionCode;

      try
      {
        ds = StoredProcedure.GetData("spHL7GetXMBySpecimenUIDAndUnitID", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: can't get XM data from VBECS DB for UpecimenUid: {0}, BloodUnitId: {1}, DivisionCode {2}.",
          specimenUid,
          bloodUnitId,
          divisionCode);
        throw new DataAccessLayerException(message, ex);
      }
      return ds.Tables[0];
    }

    /// <summary>
    /// Resolves an instrument tech ID to a single user row. A short ID adds a validation error and
    /// returns null. No match returns null without an error, and the caller reports the invalid
    /// user itself. More than one match adds an "insufficiently unique" error but still returns the
    /// first row, so processing continues while the error blocks the final insert.
    /// </summary>
    public static DataRow GetUserRecord(string userId, ref List<string> validationErrors)
    {
      if (userId.Length < MIN_USER_ID_LENGTH)
      {
        validationErrors.Add(string.Format("Tech ID: {0} is required to be at least {1} long.", userId, MIN_USER_ID_LENGTH));
        return null;
      }

      // Sent as bit 1, so the procedure is asked to search across all users rather than a
      // restricted set.
      const bool searchAllUsers = true;

      DataRow userRow = null;
      DataTable dt;
      {
        SqlParameter[] sqlParams =
        {
          new SqlParameter("@vbecsuserid", SqlDbType.NVarChar),
          new SqlParameter("@searchallusers", SqlDbType.Bit)
        };

        sqlParams[0].Value = userId;
        sqlParams[1].Value = searchAllUsers;

        try
        {
          dt = StoredProcedure.GetDataTable("spHL7GetVbecsUserWithVariableLengthID", sqlParams);
        }
        catch (Exception ex)
        {
          string message = string.Format(
            "Internal error: can't get user data from VBECS DB for UserId: {0}, SearchAllUsers: {1}.", userId, searchAllUsers ? 1 : 0);
          throw new DataAccessLayerException(message, ex);
        }
      }
      // Both a null table and an empty table mean the user is unknown.
      if (null == dt || dt.Rows.Count == 0)
      {
        return null;
      }
      if (dt.Rows.Count > 1)
      {
        validationErrors.Add(string.Format("Tech ID: {0} is insufficiently unique.", userId));
      }
      userRow = dt.Rows[0];

      return userRow;
    }

    /// <summary>
    /// Resolves a panel name and an OBX test name, plus an optional orderable test, to the blood
    /// test type ID and an optional mapped (antigen) type ID. Both outputs are zeroed first, so
    /// every false return leaves them at 0. A true return can still leave mappedTypeId at 0 when
    /// the mapping has none. ProcessPendingTestResults branches on that value for antigen and
    /// ABO/Rh handling.
    /// </summary>
    public static bool GetTestTypeMapping(string testName, string testType, int orderableTestId, out int testTypeId, out int mappedTypeId, ref List<string> validationErrors)
    {
      testTypeId = 0;
      mappedTypeId = 0;

      SqlParameter[] sqlParams =
      {
        new SqlParameter("@BloodTestPanelName", SqlDbType.NVarChar),
        new SqlParameter("@BloodTestName", SqlDbType.NVarChar),
        new SqlParameter("@OrderableTestId", SqlDbType.Int),
      };

      sqlParams[0].Value = testName;
      sqlParams[1].Value = testType;
      // Zero means no orderable test is known, so the parameter is sent as DBNull.
      // XMInterpISHandling sets OrderableTestId to 0 on crossmatch interpretations for this
      // reason.
      if (orderableTestId != 0)
      {
        sqlParams[2].Value = orderableTestId;
      }
      else
      {
        sqlParams[2].Value = DBNull.Value;
      }

      DataTable dt;
      
      try
      {
        dt = StoredProcedure.GetDataTable("spHL7GetBloodTestTypeMapping", sqlParams);
      }
      catch (Exception ex)
      {
        string message = string.Format(
          "Internal error: can't get test type mapping from VBECS DBfor TestName: {0}, TestType: {1} and orderableTestId {2}.", 
          testName,
          testType,
          orderableTestId);
        throw new DataAccessLayerException(message, ex);
      }
      // A missing table, no rows, or a row with no columns all count as "no mapping". An error is
      // recorded and false is returned.
      if (null == dt || dt.Rows.Count == 0 || dt.Rows[0].ItemArray.Length == 0)
      {
        validationErrors.Add(string.Format("PendingResultController.GetTestTypeMapping: Failed to find TestTypeId for TestName: {0} and TestType {1}.", testName, testType));
        return false;
      }
      // The value goes through ToString first, so a DBNull column becomes an empty string and
      // fails TryParse with an error instead of throwing.
      if(int.TryParse(dt.Rows[0]["BloodTestTypeId"].ToString(),out testTypeId)== false)
      {
        validationErrors.Add(string.Format("PendingResultController.GetTestTypeMapping: Cannot convert TestTypeId {0} to type int.", dt.Rows[0]["BloodTestTypeId"].ToString()));
        return false;
      }
      if (dt.Rows[0].ItemArray.Length < 1)
      {
        validationErrors.Add(string.Format("PendingResultController.GetTestTypeMapping: mapped type ID doesn't exist for test type id {0}.", testTypeId));
        return false;
      }
      // A blank or DBNull AntigenTestTypeId leaves mappedTypeId at 0 and still succeeds. Only a
      // non-empty value that is not an integer fails.
      if (null != dt.Rows[0]["AntigenTestTypeId"] && string.IsNullOrEmpty(dt.Rows[0]["AntigenTestTypeId"].ToString())==false)
      {
        if (int.TryParse(dt.Rows[0]["AntigenTestTypeId"].ToString(), out mappedTypeId) == false)
        {
          validationErrors.Add(string.Format("PendingResultController.GetTestTypeMapping: Cannot convert MappedTypeId {0} to type int.", dt.Rows[0]["AntigenTestTypeId"].ToString()));
          return false;
        }
      }

      return true;
    }
    #endregion

    #region processing

    /// <summary>
    /// Queues a row that sets an ordered test's task status to Available, carrying its RowVersion
    /// and tech ID for spUpdateOrderedTestTaskStatus. An ordered test already in the table returns
    /// false without an error, so repeated calls for one order add a single row. An empty
    /// OrderedTestGuid records an error and returns false. Success means the row count grew by
    /// exactly one.
    /// </summary>
    public static bool AddUpdateOrderedTestTaskStatus(ref DataTable updateTaskStatus, PendingTest pendingTest, ref List<string> errorList)
    {

      // The DataTable filter compares against the Guid's string form. Column names in Select
      // expressions resolve case-insensitively here, so "orderedtestguid" finds OrderedTestGuid.
      if (updateTaskStatus.Select("orderedtestguid='" + pendingTest.OrderedTestGuid + "'").Length > 0)
      {
        return false;
      }

      DataRow dr = updateTaskStatus.NewRow();
      if (pendingTest.OrderedTestGuid == Guid.Empty)
      {
        errorList.Add(string.Format("PendingResultController.AddUpdateOrderedTestTaskStatus: OrderedTestGuid is null."));
        return false;
      }
      else
      {

        if (pendingTest.OrderedTestGuid == Guid.Empty)
        {
          dr["OrderedTestGuid"] = pendingTest.OrderedTestGuid;
        }
        else
        {
          dr["OrderedTestGuid"] = pendingTest.OrderedTestGuid;
        }

        // Stores the status as the code that Utility derives from the enum, not the enum value
        // itself.
        dr["TaskStatusCode"] = Utility.GetTaskStatusCodeFromEnum(TaskStatus.Available);
        dr["RowVersion"] = pendingTest.RowVersion;
        dr["LastUpdateFunctionId"] = UpdateFunction.HL7AutoInstrumentInterface;
        dr["LastUpdateUser"] = pendingTest.TestTechId;
        int currentRowCount = updateTaskStatus.Rows.Count;
        updateTaskStatus.Rows.Add(dr);
        if (updateTaskStatus.Rows.Count == (currentRowCount + 1))
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Copies a specimen test into a row of the GetInsertPendingPatientSpecimenTestSprocTable
    /// schema. Empty order and specimen GUIDs become DBNull so the insert receives NULL rather than
    /// an all-zero GUID. The status written is always Pending, whatever the object's
    /// PendingTestStatusId holds.
    /// </summary>
    public static bool AddPendingSpecimenRow(ref DataTable pendingResultTable, PendingSpecimenTest pendingTest)
    {
      DataRow dr = pendingResultTable.NewRow();
      PendingSpecimenTest mySpecimenOrder = pendingTest;

      if (mySpecimenOrder.OrderedTestGuid == Guid.Empty)
      {
        dr["OrderedTestGuid"] = DBNull.Value;
      }
      else
      {
        dr["OrderedTestGuid"] = mySpecimenOrder.OrderedTestGuid;
      }

      if (mySpecimenOrder.PatientSpecimenGuid == Guid.Empty)
      {
        dr["PatientSpecimenGuid"] = DBNull.Value;
      }
      else
      {
        dr["PatientSpecimenGuid"] = mySpecimenOrder.PatientSpecimenGuid;
      }

      dr["BloodTestTypeId"] = mySpecimenOrder.BloodTestTypeId;
      dr["TestDate"] = mySpecimenOrder.TestDate;
      dr["TestTechId"] = mySpecimenOrder.TestTechId;
      dr["TestResultId"] = mySpecimenOrder.TestResultId;
      dr["AutoInstrumentName"] = mySpecimenOrder.AutoInstrumentName;
      dr["AutoInstrumentComments"] = mySpecimenOrder.AutoInstrumentComments;
      dr["DivisionCode"] = mySpecimenOrder.DivisionCode;
      dr["PendingTestStatusId"] = (int)PendingTestStatus.Pending;
      // For specimen tests ResultSetGuid equals the OrderedTestGuid, which GetPendingSpecimenTests
      // sets. Every result for one ordered test therefore shares a set.
      dr["SpecimenResultSetGuid"] = mySpecimenOrder.ResultSetGuid;
      dr["LastUpdateUser"] = mySpecimenOrder.LastUpdateUser;
      dr["LastUpdateFunctionId"] = UpdateFunction.HL7AutoInstrumentInterface;
      int currentRowCount = pendingResultTable.Rows.Count;
      pendingResultTable.Rows.Add(dr);
      if (pendingResultTable.Rows.Count == (currentRowCount + 1))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Copies a blood unit test into a row of the GetInsertPendingBloodUnitTestSprocTable schema.
    /// Every GUID column, including UnitResultSetGuid, is converted from Guid.Empty to DBNull.
    /// Unlike the specimen row, the status comes from the object. Returns true when exactly one row
    /// was added.
    /// </summary>
    public static bool AddPendingUnitRow(ref DataTable pendingResultTable, PendingBloodUnitTest pendingTest)
    {
      DataRow dr = pendingResultTable.NewRow();
      PendingBloodUnitTest myBloodUnitOrder = pendingTest;

      if (myBloodUnitOrder.BloodUnitTestGuid == Guid.Empty)
      {
        dr["BloodUnitTestGuid"] = DBNull.Value;
      }
      else
      {
        dr["BloodUnitTestGuid"] = myBloodUnitOrder.BloodUnitTestGuid;
      }

      if (myBloodUnitOrder.BloodUnitGuid == Guid.Empty)
      {
        dr["BloodUnitGuid"] = DBNull.Value;
      }
      else
      {
        dr["BloodUnitGuid"] = myBloodUnitOrder.BloodUnitGuid;
      }

      if (myBloodUnitOrder.OrderedUnitGuid == Guid.Empty)
      {
        dr["OrderedUnitGuid"] = DBNull.Value;
      }
      else
      {
        dr["OrderedUnitGuid"] = myBloodUnitOrder.OrderedUnitGuid;
      }
      dr["BloodTestTypeId"] = myBloodUnitOrder.BloodTestTypeId;
      dr["BloodUnitId"] = myBloodUnitOrder.BloodUnitId;
      dr["TestDate"] = myBloodUnitOrder.TestDate;
      dr["TestTechId"] = myBloodUnitOrder.TestTechId;
      dr["TestResultId"] = myBloodUnitOrder.TestResultId;
      dr["AutoInstrumentComments"] = myBloodUnitOrder.AutoInstrumentComments;

      if (myBloodUnitOrder.OrderedTestGuid == Guid.Empty)
      {
        dr["OrderedTestGuid"] = DBNull.Value;
      }
      else
      {
        dr["OrderedTestGuid"] = myBloodUnitOrder.OrderedTestGuid;
      }
      if (myBloodUnitOrder.OrderedComponentGuid == Guid.Empty)
      {
        dr["OrderedComponentGuid"] = DBNull.Value;
      }
      else
      {
        dr["OrderedComponentGuid"] = myBloodUnitOrder.OrderedComponentGuid;
      }

      dr["AutoInstrumentName"] = myBloodUnitOrder.AutoInstrumentName;
      dr["DivisionCode"] = myBloodUnitOrder.DivisionCode;
      dr["PendingTestStatusId"] = myBloodUnitOrder.PendingTestStatusId;

      if (myBloodUnitOrder.ResultSetGuid == Guid.Empty)
      {
        dr["UnitResultSetGuid"] = DBNull.Value;
      }
      else
      {
        dr["UnitResultSetGuid"] = myBloodUnitOrder.ResultSetGuid;
      }
      dr["LastUpdateUser"] = myBloodUnitOrder.LastUpdateUser;
      dr["LastUpdateFunctionId"] = UpdateFunction.HL7AutoInstrumentInterface;
      int currentRowCount = pendingResultTable.Rows.Count;
      pendingResultTable.Rows.Add(dr);
      if (pendingResultTable.Rows.Count == (currentRowCount + 1))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Adds a second row for an antigen result. It clones the test, gives the clone the mapped
    /// antigen type ID, and reduces the grade to P or N. The caller still adds the original graded
    /// row afterwards, so one OBX result yields two rows. For example, grade "3" with mapped type
    /// 42 gives a clone of type 42 with result "P", while the original keeps its own type and
    /// result "3". Returns false, having recorded errors, when the grade is not supported.
    /// </summary>
    public static bool AntigenProcessing(int mappedTypeId, PendingTest pendingTest, string comment, ref DataTable pendingDataTable, ref DataTable updateOrderTable, ref List<string> errorList)
    {

      PendingTest newTest;
      // The clone is built with the runtime subtype's copy constructor so unit or specimen fields
      // travel with it. Because it is a copy, the caller's object keeps its original type and
      // result.
      if(pendingTest is PendingBloodUnitTest)
      {
        newTest = new PendingBloodUnitTest(pendingTest as PendingBloodUnitTest);
      }
      else
      {
        newTest = new PendingSpecimenTest(pendingTest as PendingSpecimenTest);
      }
      newTest.BloodTestTypeId = mappedTypeId;

      if (String.IsNullOrEmpty(comment))
      {
        newTest.AutoInstrumentComments = string.Empty;
      }
      else
      {
        newTest.AutoInstrumentComments = comment;
      }


      // AntigenLookup returns null and records an error for an unknown grade, such as a blank or
      // "X". The check below then adds its own message and returns false, and the caller skips
      // this result.
      newTest.TestResultId = AntigenLookup(newTest, ref errorList);

      if (string.IsNullOrEmpty(newTest.TestResultId))
      {
        errorList.Add(string.Format("Not supported antigen test result ID: {0} on Test: {1} For Blood Test {2}.", newTest.TestResultId, newTest.OrderableTestName, newTest.BloodTestTypeName));
        return false;
      }

      // The row goes to whichever table the caller passed. Specimen clones also queue a task
      // status update when the order is not yet Available. AddUpdateOrderedTestTaskStatus drops
      // repeats for the same order.
      if ((pendingTest as PendingBloodUnitTest) != null)
      {
        AddPendingUnitRow(ref pendingDataTable, newTest as PendingBloodUnitTest);
      }
      else
      {
        AddPendingSpecimenRow(ref pendingDataTable, newTest as PendingSpecimenTest);
        if (pendingTest.TaskStatusCode != Utility.GetTaskStatusCodeFromEnum(TaskStatus.Available).ToString())
        {
          AddUpdateOrderedTestTaskStatus(ref updateOrderTable, newTest, ref errorList);
        }
      }
      return true;
    }

    /// <summary>
    /// Splits a combined ABO/Rh interpretation such as "A Pos" into two parts. A clone with the
    /// first token ("A") is normalized through InterpLookup and queued under the test's current
    /// type ID. The second token ("Pos") is handed back through testResultText. The caller then
    /// retargets the original test to the mapped type, and InterpResultLookup turns that token into
    /// "P".
    /// </summary>
    public static bool AboRhIterpProcessing(int testTypeId, string testComment, PendingTest pendingTest, out string testResultText, ref DataTable pendingDataTable, ref DataTable updateOrderTable, ref List<string> errorList)
    {
      testResultText = string.Empty;

      // Split with no arguments splits on any whitespace and keeps empty entries. "A  Pos" with
      // two spaces therefore gives three parts and is rejected by the count check.
      string[] results = pendingTest.TestResultText.Split();

      if (results.Count() != 2)
      {
        errorList.Add(string.Format("Not supported ABORh intrepritaion invalid count: {0} on Test: {1} For Blood Test {2}.", pendingTest.TestResultId, pendingTest.OrderableTestName, pendingTest.BloodTestTypeName));
        return false;
      }

      PendingTest newTest;
      if (pendingTest is PendingBloodUnitTest)
      {
        newTest = new PendingBloodUnitTest(pendingTest as PendingBloodUnitTest);
      }
      else
      {
        newTest = new PendingSpecimenTest(pendingTest as PendingSpecimenTest);
      }

      newTest.TestResultText = results[0];
      testResultText = results[1];

      if (string.IsNullOrEmpty(testComment))
      {
        newTest.AutoInstrumentComments = string.Empty;
      }
      else
      {
        newTest.AutoInstrumentComments = testComment;
      }

      // The clone's text now holds only the ABO part, so the lookup sees "A" or "AB" rather than
      // the whole string.
      newTest.TestResultId = InterpResultLookup(newTest, ref errorList);

      if (string.IsNullOrEmpty(newTest.TestResultId))
      {
        errorList.Add(string.Format("Not supported ABORh intrepritaion result ID: {0} on Test: {1} For Blood Test {2}.", newTest.TestResultId, newTest.OrderableTestName, newTest.BloodTestTypeName));
        return false;
      }

      if ((pendingTest as PendingBloodUnitTest) != null)
      {
        AddPendingUnitRow(ref pendingDataTable, newTest as PendingBloodUnitTest);
      }
      else
      {
        AddPendingSpecimenRow(ref pendingDataTable, newTest as PendingSpecimenTest);
        if (pendingTest.TaskStatusCode != Utility.GetTaskStatusCodeFromEnum(TaskStatus.Available).ToString())
        {
          AddUpdateOrderedTestTaskStatus(ref updateOrderTable, newTest, ref errorList);
        }
      }

      return true;
    }

    /// <summary>
    /// Merges two AntiD readings into one. It applies only when exactly two entries have names
    /// containing "AntiD". Both texts must be known grades and must reduce to the same P/N value;
    /// for example "2" and "4" both give "P" and are merged, while "0" against "3" records an error
    /// and leaves the list unchanged.
    /// </summary>
    public static void AntiD1AntiD2Compare(ref List<PendingTest> pendingTests, ref List<string> errorList)
    {
      List<PendingTest> removeList = pendingTests.FindAll(
          delegate(PendingTest x)
        {
          return x.BloodTestTypeName.Contains("AntiD");
      });

      if(removeList.Any() && removeList.Count == 2)
      {
        PendingSpecimenTest ab1 = removeList[0] as PendingSpecimenTest;
        PendingSpecimenTest ab2 = removeList[1] as PendingSpecimenTest;
        if(false == TestResultLookup.Contains(ab1.TestResultText))
        {
          errorList.Add(string.Format("Not supported AntiD1 test result ID: {0} on Test: {1} For Blood Test {2}.", ab1.TestResultId, ab1.OrderableTestName, ab1.BloodTestTypeName));
          return;
        }
        if (false == TestResultLookup.Contains(ab2.TestResultText))
        {
          errorList.Add(string.Format("Not supported AntiD2 test result ID: {0} on Test: {1} For Blood Test {2}.", ab2.TestResultId, ab2.OrderableTestName, ab2.BloodTestTypeName));
          return;
        }

        // The != compares object references. Equal letters match here because both values come
        // from the same string literals in AntigenLookUp.
        if (AntigenLookUp[ab1.TestResultText] != AntigenLookUp[ab2.TestResultText])
        {
          errorList.Add(string.Format("Not supported AntiD1 test result {0} is not equal to AntiD2 test result ID: {1} on Test: {2} For Blood Test {3}.", ab1.TestResultText, ab2.TestResultText, ab2.OrderableTestName, ab2.BloodTestTypeName));
          return;
        }

        // Both originals are removed and the first, renamed "AntiD", is appended. Two entries
        // become one at the end of the list, and that entry keeps the first reading's result text.
        pendingTests.RemoveAll(
            delegate(PendingTest x)
            {
              return x.BloodTestTypeName.Contains("AntiD1");
            });
        pendingTests.RemoveAll(
            delegate(PendingTest x)
            {
              return x.BloodTestTypeName.Contains("AntiD2");
            });
        ab1.BloodTestTypeName = "AntiD";

        pendingTests.Add(ab1);
      }
    }

    /// <summary>
    /// Prepares crossmatch tests. With two Interp entries, each is reduced to C/I/X, and the two
    /// letters are joined and resolved through XMInterpCombinedLookup into an added "XMInterp"
    /// entry. For example "Compatible" and "Incomp" give "CI", which resolves to "I". With one
    /// Interp entry, only its own code is set. In both cases an "IS" entry with result "X" is
    /// appended when none exists.
    /// </summary>
    public static void XMInterpISHandling(ref List<PendingTest> pendingTests, ref List<string> errorList)
    {
      List<PendingTest> interpList = pendingTests.FindAll(
          delegate(PendingTest x)
          {
            return x.BloodTestTypeName.Contains("Interp");
          });

      if (interpList.Any() && interpList.Count == 2)
      {
        PendingBloodUnitTest xmGrouped = interpList[0] as PendingBloodUnitTest;
        PendingBloodUnitTest xmPointSingle = interpList[1] as PendingBloodUnitTest;
        if (false == XMInterpLookup.Contains(xmGrouped.TestResultText))
        {
          errorList.Add(string.Format("Not supported Interp: {0} on Test: {1} For Blood Test {2}.", xmGrouped.TestResultText, xmGrouped.OrderableTestName, xmGrouped.BloodTestTypeName));
          return;
        }
        if (false == XMInterpLookup.Contains(xmPointSingle.TestResultText))
        {
          errorList.Add(string.Format("Not supported Interp: {0} on Test: {1} For Blood Test {2}.", xmPointSingle.TestResultText, xmPointSingle.OrderableTestName, xmPointSingle.BloodTestTypeName));
          return;
        }

        String checkResult = ((XMInterpLookup[xmGrouped.TestResultText] as string) + (XMInterpLookup[xmPointSingle.TestResultText] as string));

        if (false == XMInterpCombinedLookup.Contains(checkResult))
        {
          errorList.Add(string.Format("Not supported Interp: {0} on Test: {1} For Blood Test {2}.", xmGrouped.TestResultText, xmGrouped.OrderableTestName, xmGrouped.BloodTestTypeName));
          return;
        }
        // The combined result is built on a clone of the first entry, so it carries the same unit,
        // order and tech fields. Both originals keep their own one-letter codes.
        PendingBloodUnitTest orig = new PendingBloodUnitTest(xmGrouped);
        orig.BloodTestTypeName = "XMInterp";
        orig.TestResultText = XMInterpCombinedLookup[checkResult] as string;
        orig.TestResultId = XMInterpCombinedLookup[checkResult] as string;

        pendingTests.Add(orig);
        xmGrouped.TestResultId = XMInterpLookup[xmGrouped.TestResultText] as string;
        // Clearing the orderable test ID makes GetTestTypeMapping send DBNull for it when the type
        // of these entries is resolved.
        xmGrouped.OrderableTestId = 0;
        xmPointSingle.TestResultId = XMInterpLookup[xmPointSingle.TestResultText] as string;
        xmPointSingle.OrderableTestId = 0;
      }
      else if(interpList.Any() && interpList.Count == 1)
      {
        PendingTest xmPoint = interpList[0];
        if (false == XMInterpLookup.Contains(xmPoint.TestResultText))
        {
          errorList.Add(string.Format("Not supported Interp: {0} on Test: {1} For Blood Test {2}.", xmPoint.TestResultText, xmPoint.OrderableTestName, xmPoint.BloodTestTypeName));
          return;
        }
        // Only the result ID is set here. ProcessPendingTestResults skips its own interpretation
        // lookup for crossmatch panels, so this value is the one stored.
        xmPoint.TestResultId = XMInterpLookup[xmPoint.TestResultText] as string;
      }

      if (pendingTests.Any())
      {
        // The "IS" entry is cloned from the first test in the list, after any XMInterp entry has
        // been appended. It is matched by exact name, unlike the Contains checks above.
        if(false == pendingTests.Exists(
          delegate(PendingTest x)
          {
            return x.BloodTestTypeName == "IS";
          }))
        {
          PendingBloodUnitTest immediateSpinTest = new PendingBloodUnitTest((pendingTests[0] as PendingBloodUnitTest));
          immediateSpinTest.BloodTestTypeName = "IS";
          immediateSpinTest.TestResultText = "X";
          immediateSpinTest.TestResultId = "X";
          pendingTests.Add(immediateSpinTest);
        }
      }
    }
    /// <summary>
    /// Normalizes a reaction grade through TestResultLookup. On an unsupported text it records an
    /// error and returns null, and callers skip that result.
    /// </summary>
    public static string ResultLookup(PendingTest pendingTest, ref List<string> errorList)
    {
      if (false == TestResultLookup.Contains(pendingTest.TestResultText))
      {
        errorList.Add(string.Format("Not supported test result ID: {0} on Test: {1} For Blood Test {2}.", pendingTest.TestResultId, pendingTest.OrderableTestName, pendingTest.BloodTestTypeName));
        return null;
      }
      return TestResultLookup[pendingTest.TestResultText].ToString();
    }
    /// <summary>
    /// Reduces a grade to "P" or "N". A null return, with an error already recorded, makes
    /// AntigenProcessing drop the clone.
    /// </summary>
    public static string AntigenLookup(PendingTest pendingTest, ref List<string> errorList)
    {
      if (false == AntigenLookUp.Contains(pendingTest.TestResultText))
      {
        errorList.Add(string.Format("Not supported test result ID: {0} on Test: {1} For Blood Test {2}.", pendingTest.TestResultText, pendingTest.OrderableTestName, pendingTest.BloodTestTypeName));
        return null;
      }
      return AntigenLookUp[pendingTest.TestResultText].ToString();
    }

    /// <summary>
    /// Normalizes a crossmatch interpretation word. The error path mirrors the other lookups.
    /// </summary>
    public static string XMInterpResultLookup(PendingTest pendingTest, ref List<string> errorList)
    {
      if (false == XMInterpLookup.Contains(pendingTest.TestResultText))
      {
        errorList.Add(string.Format("Not supported test interpritation ID: {0} on Test: {1} For Blood Test {2}.", pendingTest.TestResultText, pendingTest.OrderableTestName, pendingTest.BloodTestTypeName));
        return null;
      }
      return XMInterpLookup[pendingTest.TestResultText].ToString();
    }

    /// <summary>
    /// Normalizes interpretation words through InterpLookup, used for non-crossmatch Interp tests
    /// and both halves of an ABO/Rh split. An unknown word records an error and returns null.
    /// </summary>
    public static string InterpResultLookup(PendingTest pendingTest, ref List<string> errorList)
    {
      if (false == InterpLookup.Contains(pendingTest.TestResultText))
      {
        errorList.Add(string.Format("Not supported test interpritation ID: {0} on Test: {1} For Blood Test {2}.", pendingTest.TestResultText, pendingTest.OrderableTestName, pendingTest.BloodTestTypeName));
        return null;
      }
      return InterpLookup[pendingTest.TestResultText].ToString();
    }

    /// <summary>
    /// Gets a value indicating whether a pending test of the given type exists for a specimen.
    /// </summary>
    /// <param name="specimenUID">The UID of the specimen to check.</param>
    /// <returns>True if a pending test exists; otherwise, false.</returns>
    public static bool PendingSpecimenTestExists(string specimenUID, string divisionCode, int bloodTestType)
    {
      // Checks only the Pending status, and any returned row counts as existing.
      DataTable dt = GetPendingSpecimenTest(specimenUID, divisionCode, PendingTestStatus.Pending, bloodTestType);
      return null != dt && dt.Rows.Count > 0;
    }

    /// <summary>
    /// Any pending row for this unit and test type counts. ProcessPendingTestResults turns that
    /// into an error so a second result set is not queued.
    /// </summary>
    static public bool PendingBloodUnitTestExists(string unitId, string divisionCode, int bloodTestType)
    {
      DataTable dt = GetPendingBloodUnitTest(unitId, divisionCode, PendingTestStatus.Pending, bloodTestType);
      return null != dt && dt.Rows.Count > 0;
    }

    /// <summary>
    /// The entry point for one message. It returns the list of errors, and an empty list means the
    /// queued procedures ran. Duplicate OBX test types and non-final statuses add errors without
    /// stopping, but they later block the insert. The blood unit lookup decides the path: a
    /// crossmatch needs both the unit and the crossmatch order. Other unit panels are limited to
    /// UnitAboRh, AntigenTyping and UnitWeakD. Otherwise a specimen order is looked up by panel
    /// name, and a message matching neither unit nor specimen is reported.
    /// </summary>
    public static List<String >ProcessTestResults(HL7AIOruMessage message, BloodTestPanelName bloodTestPanelName)
    {
      bool rowsFound = false;
      List<String> errorList = new List<string>();

      DataTable ibt = GetBloodUnit(message.Obr.UnitId, message.Msh.ReceivingFacility);
      Boolean bloodUnitFound = ((null != ibt) && (ibt.Rows.Count > 0));

      // Groups OBX segments by test type and keeps every member after the first of each group. For
      // example, types A, B, A yield one duplicate, and any result at all records the error.
      var duplicateTestName = from s in message.ObxSegments
                              group s by s.TestTypeId into grp         // group distinct by given field
                              from s in grp.Skip(1)                      // skip 1 to show only the duplicates
                              select s;


      if(duplicateTestName.Any())
      {
        errorList.Add(string.Format("Duplcate Tests in Message OBX.3."));
      }
      
      // Any segment whose OBX-11 status character is not Final makes this query non-empty.
      var validStatus = from s in message.ObxSegments
                        where (HL7Utility.GetObservationResultStatusEnumFromChar(s.SpecimenActionCode) != ObservationResultStatus.Final)
                              select s;

      if(validStatus.Any())
      {
        errorList.Add(string.Format("Invalid Observation Result Status OBX.11."));
      }

      // Parallel lists filled by ProcessPendingTestResults. The table at each index is the input
      // for the procedure name at the same index.
      ArrayList sprocArray = new ArrayList();
      ArrayList dtArray = new ArrayList();

      if (bloodTestPanelName == BloodTestPanelName.CrossMatch)
      {
        if (false == bloodUnitFound)
        {
          errorList.Add(string.Format("No Crossmatch Blood Unit  Available for Identifier: {0}.", message.Obr.UnitId));
          return errorList;
        }

        // From here ibt holds the crossmatch order rows, not the blood unit rows. A hit sets
        // rowsFound, which skips the panel-level specimen lookup and sends the message down the
        // unit path.
        ibt = HL7GetXMBySpecimenUIDAndUnitID(message.Obr.SpecimenUid, message.Obr.UnitId, message.Msh.ReceivingFacility);

        rowsFound = ((null != ibt) && (ibt.Rows.Count > 0));

        if (false == rowsFound)
        {
          errorList.Add(string.Format("No Crossmatch Specimen Available for Identifier: {0}.", message.Obr.SpecimenUid));
          return errorList;
        }
      }
      else if (bloodUnitFound && (bloodTestPanelName != BloodTestPanelName.UnitAboRh && bloodTestPanelName != BloodTestPanelName.AntigenTyping && bloodTestPanelName != BloodTestPanelName.UnitWeakD))
      {
        errorList.Add(string.Format("Invalid Test: {0} For Blood Unit Identifier: {1}.", bloodTestPanelName, message.Obr.UnitId));
        return errorList;
      }

      DataTable orderableTestTable = null;
      if (false == rowsFound)
      {
        // Runs only when no crossmatch rows were found. The empty test name is sent as null, so
        // the match is made on specimen and panel name alone.
        orderableTestTable = GetSpecimen(message.Obr.SpecimenUid, message.Obr.TestName, string.Empty, message.Msh.ReceivingFacility);
        rowsFound = ((null != orderableTestTable) && (orderableTestTable.Rows.Count > 0));
      }

      // Handles crossmatches and unit panels whose identifier also matched a specimen order; a
      // unit match takes precedence over the specimen path. Earlier errors in the list also stop
      // the insert here.
      if (bloodUnitFound && true == rowsFound)
      {
        string comment;
        var pendingBloodUnitTests = GetPendingBloodUnitTests(message, ref ibt, out comment, bloodTestPanelName, ref errorList);
        errorList.AddRange(ProcessPendingTestResults(pendingBloodUnitTests.ToList(), comment, ref sprocArray, ref dtArray, bloodTestPanelName));
        if (0 == errorList.Count)
        {
          try
          {
            StoredProcedure sp = new StoredProcedure();
            // All queued procedures run through one TransactionalGetValue call, and any failure is
            // wrapped with a path-specific message.
            sp.TransactionalGetValue(sprocArray, dtArray);
          }
          catch (Exception ex)
          {
            throw new DataAccessLayerException("Internal error: Crossmatch Insert Failed.", ex);
          }
        }
        return errorList;
      }

      // Handles a unit panel with no specimen order for the same identifier. The unit table, not
      // crossmatch rows, feeds GetPendingBloodUnitTests.
      if (false == rowsFound && bloodUnitFound)
      {
        string comment;
        var pendingBloodUnitTests = GetPendingBloodUnitTests(message, ref ibt, out comment, bloodTestPanelName, ref errorList);
        errorList.AddRange(ProcessPendingTestResults(pendingBloodUnitTests.ToList(), comment, ref sprocArray, ref dtArray, bloodTestPanelName));

        if (0 == errorList.Count)
        {
          try
          {
            StoredProcedure sp = new StoredProcedure();
            sp.TransactionalGetValue(sprocArray, dtArray);
          }
          catch (Exception ex)
          {
            throw new DataAccessLayerException("Internal error: Blood Unit Insert Failed.", ex);
          }
        }
        return errorList;
      }

      // Reached only when no blood unit matched, so the panel-level specimen rows decide the
      // checks below.
      if (rowsFound)
      {
        if (null == orderableTestTable)
        {
          errorList.Add("No specimen data for specimen results found");
          return errorList;
        }

        if (bloodTestPanelName == BloodTestPanelName.UnitAboRh)
        {
          errorList.Add(string.Format("Invalid Test: {0} For Specimen Identifier: {1}.", bloodTestPanelName, message.Obr.SpecimenUid));
          return errorList;
        }

        // More than one ordered test under this panel is allowed only for AntigenTyping and
        // AntibodyScreen. Those panels are matched per OBX test type later, in
        // GetPendingSpecimenTests.
        if (orderableTestTable.Rows.Count > 1 && (bloodTestPanelName != BloodTestPanelName.AntigenTyping && bloodTestPanelName != BloodTestPanelName.AntibodyScreen))
        {
          string testName = (null == orderableTestTable.Rows[0]["OrderableTestName"]) ? string.Empty : orderableTestTable.Rows[0]["OrderableTestName"].ToString();
          errorList.Add(string.Format("Multiple Tests Exist for Specimen UID: {0} and Test Name: {1}.", message.Obr.SpecimenUid, testName));
          return errorList;
        }
        string comment;
        IList<PendingTest> pendingSpecimenTests = GetPendingSpecimenTests(message, out comment, bloodTestPanelName, ref errorList);

        // Returns before processing when building the specimen tests, or the earlier message
        // checks, produced errors.
        if (errorList.Count > 0)
        {
          return errorList;
        }

        
        errorList.AddRange(ProcessPendingTestResults(pendingSpecimenTests.ToList(), comment, ref sprocArray, ref dtArray, bloodTestPanelName));

        if (0 == errorList.Count)
        {
          try
          {
            StoredProcedure sp = new StoredProcedure();
            sp.TransactionalGetValue(sprocArray, dtArray);
          }
          catch (Exception ex)
          {
            throw new DataAccessLayerException("Internal error: Patient Specimen Insert Failed.", ex);
          }
        }
        return errorList;
      }

      // Neither a unit nor a specimen matched. The message names one identifier when OBR carried
      // the same value for both, or both identifiers otherwise.
      if (message.Obr.UnitId == message.Obr.SpecimenUid)
      {
        errorList.Add(
          string.Format("No Blood Unit Or Specimen Available for Identifier: {0}.", message.Obr.UnitId));
      }
      else
      {
        errorList.Add(
          string.Format("No Blood Unit Or Specimen Available for Specimen UID: {0} and Blood Unit ID: {1}.", message.Obr.SpecimenUid, message.Obr.UnitId));
      }
      return errorList;
    }

    /// <summary>
    /// Builds one PendingBloodUnitTest per OBX segment. Every test from this message shares one new
    /// ResultSetGuid. Crossmatch order fields are copied from the first table row into each test,
    /// while other panels leave them empty and OrderableTestId at 0. The table must have at least
    /// one row, since Rows[0] is read directly.
    /// </summary>
    public static IList<PendingTest> GetPendingBloodUnitTests(HL7AIOruMessage message, ref DataTable bloodUnitTable, out string comment, BloodTestPanelName bloodTestPanelName, ref List<string> validationErrors)
    {
      //common
      Guid resultSetGuid = Guid.NewGuid();
      // The OBR comment is given to each test here, but ProcessPendingTestResults clears it again
      // except on Interp tests.
      comment = message.Obr.TestComment;

      //blood unit
      Guid bloodUnitGuid = ((bloodUnitTable.Rows.Count) > 1) ? Guid.Empty : (Guid)(bloodUnitTable.Rows[0]["BloodUnitGuid"]);

      //order
      int orderableTestId = 0;
      Guid orderedTestGuid = Guid.Empty;
      Guid orderedUnitGuid = Guid.Empty;
      Guid orderedComponentGuid = Guid.Empty;
      Guid patientSpecimenGuid = Guid.Empty;
      Guid bloodUnitStatusGuid = Guid.Empty;
      byte[] rowVersion = new byte[1];

      if (bloodTestPanelName == BloodTestPanelName.CrossMatch)
      {
        if (bloodUnitTable.Rows.Count > 1)
        {
          // With several crossmatch rows, a mix of rows carrying an ordered test and rows carrying
          // an ordered component is reported as an error. Processing still continues, and the
          // error blocks the insert.
          bool resultsTest = bloodUnitTable.Select("orderedtestguid IS NOT NULL").Length > 0;
          bool resultsComponentTest = bloodUnitTable.Select("orderedcomponentguid IS NOT NULL").Length > 0;

          if (resultsTest && resultsComponentTest)
          {
            validationErrors.Add(string.Format("Test and Repeat Test Found For BloodUnitId: {0} and SpecimenUid: {1}.", message.Obr.UnitId, message.Obr.SpecimenUid));
          }
        }

        // A missing OrderableTestId defaults to 9; otherwise the column value is cast directly to
        // int.
        orderableTestId = (bloodUnitTable.Rows[0]["OrderableTestId"] == DBNull.Value) ? 9 : (int)bloodUnitTable.Rows[0]["OrderableTestId"];
        orderedTestGuid = (bloodUnitTable.Rows[0]["OrderedTestGuid"] == DBNull.Value) ? Guid.Empty : (Guid)(bloodUnitTable.Rows[0]["OrderedTestGuid"]);
        // The ordered unit is taken only when a single crossmatch row makes it unambiguous.
        if (bloodUnitTable.Rows.Count == 1)
        {
          orderedUnitGuid = (bloodUnitTable.Rows[0]["OrderedUnitGuid"] == DBNull.Value) ? Guid.Empty : (Guid)(bloodUnitTable.Rows[0]["OrderedUnitGuid"]);
        }
        else
        {
          orderedUnitGuid = Guid.Empty;
        }
        orderedComponentGuid = (bloodUnitTable.Rows[0]["OrderedComponentGuid"] == DBNull.Value) ? Guid.Empty : (Guid)(bloodUnitTable.Rows[0]["OrderedComponentGuid"]);
        patientSpecimenGuid = (bloodUnitTable.Rows[0]["PatientSpecimenGuid"] == DBNull.Value) ? Guid.Empty : (Guid)(bloodUnitTable.Rows[0]["PatientSpecimenGuid"]);
        rowVersion = (bloodUnitTable.Rows[0]["RowVersion"] == DBNull.Value) ? null : (byte[])bloodUnitTable.Rows[0]["RowVersion"];
      }
      IList<PendingTest> pendingTests = new List<PendingTest>();
      foreach (HL7AIOruMessage.ObxSegment row in message.ObxSegments)
      {
        //pending test
        PendingBloodUnitTest pendingTest = new PendingBloodUnitTest();

        // Segments whose type contains "Comment" produce no test. The same rule applies in
        // GetPendingSpecimenTests.
        if (row.TestTypeId.Contains("Comment"))
          continue;

        pendingTest.BloodUnitGuid = bloodUnitGuid;
        pendingTest.OrderedTestGuid = orderedTestGuid;
        pendingTest.OrderedUnitGuid = orderedUnitGuid;
        pendingTest.OrderedComponentGuid = orderedComponentGuid;
        pendingTest.PatientSpecimenGuid = patientSpecimenGuid;
        pendingTest.OrderableTestId = orderableTestId;
        pendingTest.BloodUnitStatusGuid = bloodUnitStatusGuid;
        pendingTest.AutoInstrumentComments = comment;
        pendingTest.OrderableTestName = message.Obr.TestName;
        pendingTest.TestTechId = row.TestTechId;
        pendingTest.BloodTestTypeName = row.TestTypeId;
        pendingTest.TestDate = row.TestDateTime;
        pendingTest.TestResultText = row.TestResultId;
        pendingTest.DivisionCode = message.Msh.ReceivingFacility;
        // The status is stored as a byte, and AddPendingUnitRow copies it into the row's int
        // column.
        pendingTest.PendingTestStatusId = (byte)PendingTestStatus.Pending;
        pendingTest.AutoInstrumentName = message.Obr.InstrumentName;
        pendingTest.RowVersion = rowVersion;
        pendingTest.BloodUnitId = message.Obr.UnitId;
        pendingTest.ResultSetGuid = resultSetGuid;

        pendingTests.Add(pendingTest);
      }

      return pendingTests;
    }

    /// <summary>
    /// Builds the pending specimen tests for the OBX segments of the message, looking up the ordered test of each one.
    /// </summary>
    /// <param name="message">The HL7 message contents.</param>
    /// <returns>The pending specimen tests.</returns>
    public static IList<PendingTest> GetPendingSpecimenTests(HL7AIOruMessage message, out string comment, BloodTestPanelName bloodTestPanelName, ref List<string> validationErrors)
    {
      // A null segment list returns an empty list, which ProcessPendingTestResults treats as a
      // specimen batch with nothing to insert.
      IList<PendingTest> pendingTests = new List<PendingTest>();

      comment = message.Obr.TestComment;

      if (null == message.ObxSegments)
        return pendingTests;
      
      foreach (HL7AIOruMessage.ObxSegment row in message.ObxSegments)
      {
        PendingSpecimenTest pendingTest = new PendingSpecimenTest();

        if (row.TestTypeId.Contains("Comment"))
          continue;

        pendingTest.OrderableTestName = message.Obr.TestName;
        pendingTest.TestTechId = row.TestTechId;
        pendingTest.BloodTestTypeName = row.TestTypeId;
        pendingTest.TestDate = row.TestDateTime;
        pendingTest.TestResultText = row.TestResultId;
        pendingTest.DivisionCode = message.Msh.ReceivingFacility;
        pendingTest.PendingTestStatusId = (byte)PendingTestStatus.Pending;
        pendingTest.AutoInstrumentName = message.Obr.InstrumentName;
        pendingTest.SpecimenUid = message.Obr.SpecimenUid;

        // Each OBX test type is matched to its own ordered test. Exactly one row fills the order
        // fields and adds the test. Several rows, or none, record an error and return the tests
        // built so far without looking at later segments.
        DataTable oIDT = GetSpecimen(message.Obr.SpecimenUid, message.Obr.TestName, row.TestTypeId, message.Msh.ReceivingFacility);

        if ((null != oIDT) && (oIDT.Rows.Count == 1) && (oIDT.Rows[0].ItemArray.Any() == true))
        {
          pendingTest.OrderedTestGuid = (Guid)oIDT.Rows[0]["OrderedTestGuid"];
          // Using the ordered test GUID as the result set ties all results for one order together.
          pendingTest.ResultSetGuid = pendingTest.OrderedTestGuid;
          pendingTest.PatientSpecimenGuid = (Guid)oIDT.Rows[0]["PatientSpecimenGuid"];
          pendingTest.RowVersion = (byte[])oIDT.Rows[0]["RowVersion"];
          pendingTest.OrderName = oIDT.Rows[0]["OrderableTestName"].ToString();

          int orderableTestId = 0;
          // A non-numeric OrderableTestId records an error but still adds the test with ID 0. The
          // error then stops ProcessTestResults before processing.
          if (int.TryParse(oIDT.Rows[0]["OrderableTestId"].ToString(), out orderableTestId) == false)
          {
            validationErrors.Add(string.Format("PendingResultController.GetTestTypeMapping: Cannot convert TestTypeId: {0} to type int for test name: {1}.", oIDT.Rows[0]["OrderableTestId"], pendingTest.OrderName));
          }
          else
          {
            pendingTest.OrderableTestId = orderableTestId;
          }

          pendingTest.TaskStatusCode = oIDT.Rows[0]["TaskStatusCode"].ToString();
          pendingTests.Add(pendingTest);
        }
        else if ((null != oIDT) && (oIDT.Rows.Count > 1))
        {
          string testName = (null == oIDT.Rows[0]["OrderableTestName"]) ? string.Empty : oIDT.Rows[0]["OrderableTestName"].ToString();
          validationErrors.Add(string.Format("Multiple Tests Exist for Specimen UID: {0} and Test Name: {1}.", message.Obr.SpecimenUid, testName));
          return pendingTests;
        }
        else if ((null != oIDT) && (oIDT.Rows.Count < 1))
        {
          int bloodTestTypeId = 0;
          int mappedTypeId = 0;
          // With no ordered test found, the mapping is still attempted so that its own errors
          // appear alongside the "not available" message. Its outputs are discarded.
          GetTestTypeMapping(pendingTest.OrderableTestName, pendingTest.BloodTestTypeName, pendingTest.OrderableTestId, out bloodTestTypeId, out mappedTypeId, ref validationErrors);

          validationErrors.Add(string.Format("No Blood Unit Or Specimen Available for Identifier: {0} and Test Name: {1}.", message.Obr.SpecimenUid, row.TestTypeId));
          return pendingTests;
        }
      }
      return pendingTests;
    }

    /// <summary>
    /// Validates and converts the tests into insert rows, then queues the procedures. The first
    /// test's runtime type decides unit or specimen handling for the whole list. Panel-specific
    /// steps merge AntiD readings or prepare crossmatch interpretations first. Each test then goes
    /// through user lookup, type mapping, optional antigen or ABO/Rh expansion and result
    /// normalization. Any error anywhere leaves sprocArray and dtArray untouched.
    /// </summary>
    public static List<string> ProcessPendingTestResults(List<PendingTest> pendingTests, string comment, ref ArrayList sprocArray, ref ArrayList dtArray, BloodTestPanelName bloodTestPanelName)
    {
      List<string> errorList = new List<string>();

      bool trueAntigen = false;

      if(bloodTestPanelName == BloodTestPanelName.AntigenTyping)
      {
        trueAntigen = true;
      }

      var first = pendingTests.FirstOrDefault();

      // An empty list, or a first element that is not a unit test, selects the specimen path.
      bool isBloodUnit = first as PendingBloodUnitTest != null;

      DataTable pendingSpecimenTest = GetInsertPendingPatientSpecimenTestSprocTable();
      DataTable pendingBloodUnitTest = GetInsertPendingBloodUnitTestSprocTable();
      DataTable orderTaskStatusTable = GetOrderTaskStatusSprocTable();

      if (bloodTestPanelName == BloodTestPanelName.AntiD1AndAntiD2 || bloodTestPanelName == BloodTestPanelName.TypeAndScreen)
      {
        AntiD1AntiD2Compare(ref pendingTests, ref errorList);
      }
      else if (bloodTestPanelName == BloodTestPanelName.CrossMatch)
      {
        XMInterpISHandling(ref pendingTests, ref errorList);
        // For a crossmatch, the order's task status is queued once, from the first test, when the
        // order is not already Available.
        if(pendingTests.Any() && pendingTests[0].OrderedTestGuid != Guid.Empty)
        {
          if(pendingTests[0].TaskStatusCode != Utility.GetTaskStatusCodeFromEnum(TaskStatus.Available).ToString())
          {
            AddUpdateOrderedTestTaskStatus(ref orderTaskStatusTable, pendingTests[0], ref errorList);
          }
        }
      }

      // Caches resolved users by the raw instrument tech ID, so each distinct ID is queried once
      // per call. IDs that fail to resolve are not cached and are queried again for each later
      // test.
      Dictionary<string, DataRow> userLookup = new Dictionary<string, DataRow>();
      string requestedBy = null;
      foreach (PendingTest result in pendingTests)
      {
        int bloodTestTypeId = 0;
        int mappedTypeId = 0;
        // Comments are cleared on every test and restored below only for Interp tests other than
        // RhInterp.
        result.AutoInstrumentComments = string.Empty;

        DataRow userDataRow = null;
        if (!userLookup.ContainsKey(result.TestTechId))
        {
          userDataRow = GetUserRecord(result.TestTechId, ref errorList);
          if (null == userDataRow || null == StDbNullConvert.ToString(userDataRow["VbecsUserId"]))
          {
            errorList.Add(string.Format("Invalid User ID: {0} on Test: {1}.", result.TestTechId, result.BloodTestTypeName));
            // A test whose tech cannot be resolved is skipped. The recorded error keeps anything
            // from being inserted.
            continue;
          }
          userLookup.Add(result.TestTechId, userDataRow);
        }
        else
        {
          userDataRow = userLookup[result.TestTechId];
        }

        // From here the stored tech and last-update user are the resolved VBECS user ID, not the
        // ID sent by the instrument.
        result.TestTechId = userDataRow["VbecsUserId"].ToString();
        result.LastUpdateUser = result.TestTechId;
        // The email of the first resolved user is kept as the recipient for any lock conflict
        // notice.
        if (null == requestedBy)
        {
          requestedBy = StDbNullConvert.ToString(userDataRow["UserEmail"]);
        }

        if (result.BloodTestTypeName.Contains("Interp") && !result.BloodTestTypeName.Contains("RhInterp"))
        {
          result.AutoInstrumentComments = comment;
        }

        // Specimen tests queue their order's task status here, one row per ordered test.
        if (!isBloodUnit)
        {
          if(result.TaskStatusCode != Utility.GetTaskStatusCodeFromEnum(TaskStatus.Available).ToString())
          {
            AddUpdateOrderedTestTaskStatus(ref orderTaskStatusTable, result, ref errorList);
          }
        }

        // A test whose type cannot be mapped adds an error and produces no row.
        if (GetTestTypeMapping(result.OrderableTestName, result.BloodTestTypeName, result.OrderableTestId, out bloodTestTypeId, out mappedTypeId, ref errorList) == true)
        {
          result.BloodTestTypeId = bloodTestTypeId;

          // The antigen split applies only on the AntigenTyping panel and only when the mapping
          // returned a mapped type.
          if ((mappedTypeId != 0) && trueAntigen == true)
          {
            if (isBloodUnit == true)
            {
              // A fresh result set GUID is set before cloning, so the antigen row and the graded
              // row for this unit result share it.
              result.ResultSetGuid = Guid.NewGuid();
              if (AntigenProcessing(mappedTypeId, result, comment, ref pendingBloodUnitTest, ref orderTaskStatusTable, ref errorList) == false)
                continue;
            }
            else
            {
              {
                if (AntigenProcessing(mappedTypeId, result, comment, ref pendingSpecimenTest, ref orderTaskStatusTable, ref errorList) == false)
                  continue;
              }
            }
          }
          else if (mappedTypeId != 0 && result.BloodTestTypeName == "ABORhInterp")
          {
            String testResultText;
            if (isBloodUnit == true)
            {
              if (AboRhIterpProcessing(bloodTestTypeId, comment, result, out testResultText, ref pendingBloodUnitTest, ref orderTaskStatusTable, ref errorList) == false)
                continue;
            }
            else
            {
              if (AboRhIterpProcessing(bloodTestTypeId, comment, result, out testResultText, ref pendingSpecimenTest, ref orderTaskStatusTable, ref errorList) == false)
                continue;
            }
            result.BloodTestTypeId = mappedTypeId;
            result.TestResultText = testResultText;
          }

          // Crossmatch Interp tests already got their result IDs in XMInterpISHandling, so the
          // lookup is skipped for them. Other Interp tests go through InterpLookup, and all
          // non-Interp tests through the grade lookup.
          if (result.BloodTestTypeName.Contains("Interp") == true)
          {
            if(bloodTestPanelName != BloodTestPanelName.CrossMatch)
            {
              result.TestResultId = InterpResultLookup(result, ref errorList);
              if (null == result.AutoInstrumentComments)
              {
                result.AutoInstrumentComments = string.Empty;
              }
              if(string.IsNullOrEmpty(result.TestResultId))
              {
                continue;
              }
            }
          }
          else
          {
            result.TestResultId = ResultLookup(result, ref errorList);
            if (string.IsNullOrEmpty(result.TestResultId))
            {
              continue;
            }
          }

          // Reached only after a successful mapping and lookup, so every queued row has a type ID
          // and a normalized result.
          if (isBloodUnit)
          {
            AddPendingUnitRow(ref pendingBloodUnitTest, (result as PendingBloodUnitTest));
          }
          else
          {
            AddPendingSpecimenRow(ref pendingSpecimenTest, (result as PendingSpecimenTest));
          }
        }
      }

      // The duplicate and lock checks use the first test's unit, division and order GUIDs for
      // every queued row.
      if (isBloodUnit)
      {
        PendingBloodUnitTest result = pendingTests.Any() ? (pendingTests.First() as PendingBloodUnitTest) : new PendingBloodUnitTest();
        if (result == null)
        {
          errorList.Add("There are no results to process for Blood Unit");
          return errorList;
        }

        foreach (DataRow dr in pendingBloodUnitTest.Rows)
        {
          if (dr == null || dr["BloodTestTypeId"] == null)
          {
            errorList.Add(string.Format("There are no results to process for Blood Unit: {0}.", result.BloodUnitId));
            break;
          }
          // Each queued test type is checked for an existing pending result on the unit. The first
          // hit records an error and stops the loop, with a crossmatch-specific message for
          // crossmatch panels.
          bool testExists = PendingBloodUnitTestExists(result.BloodUnitId, result.DivisionCode, Convert.ToInt16(dr["BloodTestTypeId"]));
          if (testExists == true)
          {
            if (bloodTestPanelName == BloodTestPanelName.CrossMatch)
            {
              errorList.Add(string.Format("There is already a pending crossmatch test for Blood Unit ID: {0}.", result.BloodUnitId));
              break;
            }
            errorList.Add(string.Format("There is already a pending blood unit test for Blood Unit ID: {0}.", result.BloodUnitId));
            break;
          }
        }
        // The lock check runs only when nothing else failed. A conflict both adds the message and
        // mails the first resolved user.
        if (0 == errorList.Count && LockManager.IsPendingBloodUnitTestLocked(result.BloodUnitGuid, result.BloodUnitId, result.OrderedUnitGuid, result.DivisionCode))
        {
          string msg = string.Format(StrRes.ValidMsg.Locking.PendingBloodUnitTestExists(result.BloodUnitId).ResString, result.BloodUnitId);

          errorList.Add(msg);

          SendLockingConflictEmail(requestedBy, msg);
        }
      }
      else
      {
        // orderedTestId collects the ordered test GUIDs of the queued rows as a comma-separated
        // string for the lock check. For example, two rows give "g1,g2", since the separator is
        // empty before the first item and "," afterwards.
        string orderedTestId = string.Empty;
        string hyphenLocation = string.Empty;
        PendingSpecimenTest result = pendingTests.Any() ? (pendingTests.First() as PendingSpecimenTest) : new PendingSpecimenTest();
        if (result == null)
        {
          errorList.Add("There are no results to process for Specimen");
          return errorList;
        }

        foreach (DataRow dr in pendingSpecimenTest.Rows)
        {
          if (dr == null || dr["BloodTestTypeId"] == null)
          {
            errorList.Add(string.Format("There are not specimen test rows to process for Specimen UID: {0} and Test Name: {1}.", result.SpecimenUid, result.OrderName));
            break;
          }
          bool testExists = PendingSpecimenTestExists(result.SpecimenUid, result.DivisionCode, Convert.ToInt16(dr["BloodTestTypeId"]));
          if (testExists == true)
          {
            errorList.Add(string.Format("There is already a pending specimen test for Specimen UID: {0} and Test Name: {1}.", result.SpecimenUid, result.OrderName));
            break;
          }
          orderedTestId +=  hyphenLocation + dr["OrderedTestGuid"].ToString();
          hyphenLocation = ",";
        }

        if (0 == errorList.Count && LockManager.IsPendingSpecimenTestLocked(result.PatientSpecimenGuid, orderedTestId, result.DivisionCode))
        {
          string msg = string.Format(StrRes.ValidMsg.Locking.PendingSpecimenTestExists(result.SpecimenUid).ResString, result.SpecimenUid);

          errorList.Add(msg);

          SendLockingConflictEmail(requestedBy, msg);
        }
      }
      // Procedures are queued only when the whole batch is clean. Names and tables are added at
      // matching positions in the two lists.
      if (0 == errorList.Count)
      {

        if (isBloodUnit)
        {
          sprocArray.Add("dbo.spHL7InsertPendingBloodUnitTest");
          dtArray.Add(pendingBloodUnitTest);

          // Unit batches include the task status update only for crossmatches that queued one.
          if(bloodTestPanelName == BloodTestPanelName.CrossMatch && orderTaskStatusTable.Rows.Count>0)
          {
            dtArray.Add(orderTaskStatusTable);
            sprocArray.Add("dbo.spUpdateOrderedTestTaskStatus");
          }
        }
        else
        {
          // Specimen batches always queue both procedures, even when the task status table has no
          // rows.
          sprocArray.Add("dbo.spHL7InsertPendingSpecimenTest");
          sprocArray.Add("dbo.spUpdateOrderedTestTaskStatus");
          dtArray.Add(pendingSpecimenTest);
          dtArray.Add(orderTaskStatusTable);
        }
      }

      return errorList;
    }

    /// <summary>
    /// A null address sends nothing. A failed send is caught and logged at Info level with the
    /// recipient and body, so the caller's error list is unaffected.
    /// </summary>
    static private void SendLockingConflictEmail(string emailAddress, string messageBody)
    {
      if (null != emailAddress)
      {
        try
        {
          HL7MailMessage mail = new HL7MailMessage();
          mail.SendMessage(emailAddress, "Auto_Instrument.HL7.Parser@mail.example", "Pending Results Controller Error", messageBody);
        }
        catch
        {
          _eventsLogger.Info(string.Format("Error trying to email <{0}> : {1}", emailAddress, messageBody));
        }
      }
    }

    #endregion

    #region OpenOrderLogic
    /// <summary>
    /// Builds the empty table passed to spHL7InsertPendingBloodUnitTest. Its column names must
    /// match those AddPendingUnitRow writes, or that method throws when setting a value.
    /// </summary>
    public static DataTable GetInsertPendingBloodUnitTestSprocTable()
    {
      DataTable outputTable = new DataTable("PendingBloodUnitTest");

      outputTable.Columns.Add("BloodUnitTestGuid", typeof(Guid));
      outputTable.Columns.Add("BloodUnitGuid", typeof(Guid));
      outputTable.Columns.Add("BloodTestTypeId", typeof(int));
      outputTable.Columns.Add("BloodUnitId", typeof(string));
      outputTable.Columns.Add("TestDate", typeof(DateTime));
      outputTable.Columns.Add("TestTechId", typeof(string));
      outputTable.Columns.Add("TestResultId", typeof(string));
      outputTable.Columns.Add("AutoInstrumentComments", typeof(string));
      outputTable.Columns.Add("OrderedTestGuid", typeof(Guid));
      outputTable.Columns.Add("OrderedComponentGuid", typeof(Guid));
      outputTable.Columns.Add("AutoInstrumentName", typeof(string));
      outputTable.Columns.Add("DivisionCode", typeof(string));
      outputTable.Columns.Add("PendingTestStatusId", typeof(int));
      outputTable.Columns.Add("UnitResultSetGuid", typeof(Guid));
      outputTable.Columns.Add("OrderedUnitGuid", typeof(Guid));
      outputTable.Columns.Add("LastUpdateUser", typeof(string));
      outputTable.Columns.Add("LastUpdateFunctionId", typeof(int));

      return outputTable;
    }
    /// <summary>
    /// Builds the empty table passed to spHL7InsertPendingSpecimenTest, matching the columns
    /// AddPendingSpecimenRow fills.
    /// </summary>
    public static DataTable GetInsertPendingPatientSpecimenTestSprocTable()
    {
      DataTable outputTable = new DataTable("PendingSpecimenTest");

      outputTable.Columns.Add("OrderedTestGuid", typeof(Guid));
      outputTable.Columns.Add("PatientSpecimenGuid", typeof(Guid));
      outputTable.Columns.Add("BloodTestTypeId", typeof(int));
      outputTable.Columns.Add("TestDate", typeof(DateTime));
      outputTable.Columns.Add("TestTechId", typeof(string));
      outputTable.Columns.Add("TestResultId", typeof(string));
      outputTable.Columns.Add("AutoInstrumentName", typeof(string));
      outputTable.Columns.Add("AutoInstrumentComments", typeof(string));
      outputTable.Columns.Add("DivisionCode", typeof(string));
      outputTable.Columns.Add("PendingTestStatusId", typeof(int));
      outputTable.Columns.Add("SpecimenResultSetGuid", typeof(Guid));
      outputTable.Columns.Add("LastUpdateUser", typeof(string));
      outputTable.Columns.Add("LastUpdateFunctionId", typeof(int));

      return outputTable;
    }

    /// <summary>
    /// Builds the empty table for spUpdateOrderedTestTaskStatus, filled by
    /// AddUpdateOrderedTestTaskStatus.
    /// </summary>
    public static DataTable GetOrderTaskStatusSprocTable()
    {
      DataTable outputTable = new DataTable("PendingSpecimenTest");
      outputTable.Columns.Add("OrderedTestGuid", typeof(Guid));
      outputTable.Columns.Add("RowVersion", typeof(byte[]));
      outputTable.Columns.Add("TaskStatusCode", typeof(string));
      outputTable.Columns.Add("LastUpdateUser", typeof(string));
      outputTable.Columns.Add("LastUpdateFunctionId", typeof(int));

      return outputTable;
    }
    #endregion

    #region XmData

    private static Hashtable _xminterpCombinedLookup;

    /// <summary>
    /// Keys are two XMInterpLookup codes joined in order. "CC" gives "C", and any pair containing
    /// "I" gives "I". Blank and "X" keys are also listed. A joined key not listed makes
    /// XMInterpISHandling record an error.
    /// </summary>
    private static Hashtable XMInterpCombinedLookup
    {
      get
      {
        if (null == _xminterpCombinedLookup)
        {
          _xminterpCombinedLookup = new Hashtable();
          _xminterpCombinedLookup.Add(string.Empty, "X");
          _xminterpCombinedLookup.Add("X", "X");
          _xminterpCombinedLookup.Add("CC", "C");
          _xminterpCombinedLookup.Add("CI", "I");
          _xminterpCombinedLookup.Add("IC", "I");
          _xminterpCombinedLookup.Add("II", "I");
        }
        return _xminterpCombinedLookup;
      }
    }
    #endregion

    #region PendingTestData

    /// <summary>
    /// Adds the unit identity and order links to the shared test fields. Both constructors set
    /// every field of their own. The copy constructor shares the source's RowVersion array rather
    /// than copying its bytes.
    /// </summary>
    public class PendingBloodUnitTest : PendingTest
    {
      public PendingBloodUnitTest(PendingBloodUnitTest pendingTest)
        : base(pendingTest)
      {
        PendingBloodUnitTestId = pendingTest.PendingBloodUnitTestId;
        BloodUnitTestGuid = pendingTest.BloodUnitTestGuid;
        BloodUnitGuid = pendingTest.BloodUnitGuid;
        BloodUnitId = pendingTest.BloodUnitId;
        OrderedComponentGuid = pendingTest.OrderedComponentGuid;
        OrderedUnitGuid = pendingTest.OrderedUnitGuid;
        BloodUnitStatusGuid = pendingTest.BloodUnitStatusGuid;
      }

      public PendingBloodUnitTest()
      {
        PendingBloodUnitTestId = 0;
        BloodUnitTestGuid = Guid.Empty;
        BloodUnitGuid = Guid.Empty;
        BloodUnitId = string.Empty;
        OrderedComponentGuid = Guid.Empty;
        OrderedUnitGuid = Guid.Empty;
        BloodUnitStatusGuid = Guid.Empty;
      }

      public int PendingBloodUnitTestId { get; set; }
      public Guid BloodUnitTestGuid { get; set; }
      public Guid BloodUnitGuid { get; set; }
      public string BloodUnitId { get; set; }
      public Guid OrderedComponentGuid { get; set; }
      public Guid OrderedUnitGuid { get; set; }
      public Guid BloodUnitStatusGuid { get; set; }
    }

    /// <summary>
    /// Adds the specimen UID and order name used in specimen error messages and checks. The copy
    /// constructor carries them over to clones made during antigen and ABO/Rh processing.
    /// </summary>
    public class PendingSpecimenTest : PendingTest
    {
      public PendingSpecimenTest()
      {
        SpecimenTestGuid = Guid.Empty;
        OrderName = string.Empty;
        SpecimenUid = string.Empty;
      }

      public PendingSpecimenTest(PendingSpecimenTest pendingTest)
        : base(pendingTest)
      {
        SpecimenTestGuid = pendingTest.SpecimenTestGuid;
        OrderName = pendingTest.OrderName;
        SpecimenUid = pendingTest.SpecimenUid;
      }

      public Guid SpecimenTestGuid { get; set; }
      public string OrderName { get; set; }
      public string SpecimenUid { get; set; }
    }

    /// <summary>
    /// Carries one OBX result through processing. TestResultText holds the instrument's text and
    /// TestResultId the normalized code that is stored. TestDate keeps its default in the
    /// parameterless constructor until a builder sets it.
    /// </summary>
    public class PendingTest
    {
      public PendingTest()
      {
        BloodTestTypeId = 0;
        BloodTestTypeName = string.Empty;
        TestTechId = string.Empty;
        TestResultId = string.Empty;
        TestTechUserName = string.Empty;
        TestResultText = string.Empty;
        AutoInstrumentComments = string.Empty;
        AutoInstrumentName = string.Empty;
        DivisionCode = string.Empty;
        PendingTestStatusId = 0;
        ResultSetGuid = Guid.Empty;
        OrderableTestId = 0;
        OrderableTestName = string.Empty;
        RowVersion = null;
        LastUpdateUser = string.Empty;
        OrderedTestGuid = Guid.Empty;
        PatientSpecimenGuid = Guid.Empty;
      }

      /// <summary>
      /// TaskStatusCode is not copied, so clones have it null. AntigenProcessing and
      /// AboRhIterpProcessing read it from the original test instead.
      /// </summary>
      public PendingTest(PendingTest pendingTest)
      {
        BloodTestTypeId = pendingTest.BloodTestTypeId;
        BloodTestTypeName = pendingTest.BloodTestTypeName;
        TestTechId = pendingTest.TestTechId;
        TestDate = pendingTest.TestDate;
        TestResultId = pendingTest.TestResultId;
        TestTechUserName = pendingTest.TestTechUserName;
        TestResultText = pendingTest.TestResultText;
        AutoInstrumentComments = pendingTest.AutoInstrumentComments;
        AutoInstrumentName = pendingTest.AutoInstrumentName;
        DivisionCode = pendingTest.DivisionCode;
        PendingTestStatusId = pendingTest.PendingTestStatusId;
        ResultSetGuid = pendingTest.ResultSetGuid;
        OrderableTestId = pendingTest.OrderableTestId;
        OrderableTestName = pendingTest.OrderableTestName;
        RowVersion = pendingTest.RowVersion;
        LastUpdateUser = pendingTest.LastUpdateUser;
        OrderedTestGuid = pendingTest.OrderedTestGuid;
        PatientSpecimenGuid = pendingTest.PatientSpecimenGuid;
      }

      public int BloodTestTypeId { get; set; }
      public string BloodTestTypeName { get; set; }
      public DateTime TestDate { get; set; }
      public string TestTechId { get; set; }
      public string TestResultId { get; set; }
      public string TestTechUserName { get; set; }
      public string TestResultText { get; set; }
      public string AutoInstrumentComments { get; set; }
      public string AutoInstrumentName { get; set; }
      public string DivisionCode { get; set; }
      /// <summary>
      /// A byte here, written into an int column by AddPendingUnitRow.
      /// </summary>
      public byte PendingTestStatusId { get; set; }
      public Guid ResultSetGuid { get; set; }
      public int OrderableTestId { get; set; }
      public string OrderableTestName { get; set; }
      public byte[] RowVersion { get; set; }
      public string LastUpdateUser { get; set; }
      public Guid OrderedTestGuid { get; set; }
      public Guid PatientSpecimenGuid { get; set; }
      /// <summary>
      /// Filled only for specimen tests, from the ordered test row. It is compared with the
      /// Available code to decide whether a task status update is queued.
      /// </summary>
      public string TaskStatusCode { get; set; }
    }

    #endregion
  }
}
