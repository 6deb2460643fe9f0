namespace renrelio.vbecs.DAL.HL7AL
{
    using System;
    using System.Data;
    using System.Text;
    using renrelio.vbecs.Common;
    using renrelio.vbecs.Common.Extensions;

    /// <summary>
    /// Represents an OMG^O19 message type.
    /// </summary>
    public class VbecsOmgMessage
    {
        /// <summary>Represents the carriage return char.</summary>
        private const string CARRIAGE_RETURN = "\r";

        /// <summary>Represents the OML message type.</summary>
        private const string MESSAGE_TYPE    = "OMG^O19";

        /// <summary>Returns the current date time.</summary>
        private static string GetMessageDateTime ()
        {
            // "zzz" writes an offset such as "-05:00"; removing the colon leaves "-0500" after the
            // 14 digits of date and time.
            return DateTime.Now.ToString ("yyyyMMddHHmmsszzz").Replace (":", "");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VbecsOmgMessage"/> class.
        /// </summary>
        public VbecsOmgMessage ()
        {
        }

        /// <summary>
        /// Patients the order update.
        /// </summary>
        /// <param name="dtOrderUpdate">The dt order update.</param>
        /// <exception cref="System.ArgumentNullException">dtOrderUpdate</exception>
        public void PatientOrderUpdate (DataTable dtOrderUpdate)
        {
            // The table is read only at Rows[0], so it also needs at least one row, or the segment
            // builders throw.
            if (dtOrderUpdate == null) 
            { 
                throw new ArgumentNullException ("dtOrderUpdate"); 
            }

            // Always the CPRS interface. Its settings supply the separators and IDs for every
            // segment.
            var hL7Interface = new HL7Interface (InterfaceName.CPRS.ToString ());

            // Segments are built in HL7 order (MSH, PID, ORC, OBR). Each ends with a carriage
            // return, so plain concatenation gives the whole message.
            string messageHeader = BuildMSHSegment(hL7Interface);
            string patientIdentification = BuildPIDSegment(hL7Interface, dtOrderUpdate);
            string commonOrder = BuildORCSegment(hL7Interface, dtOrderUpdate);
            string observationRequest = BuildOBRSegment(hL7Interface, dtOrderUpdate);

            var sbOutFlatFileContents = new StringBuilder();
            sbOutFlatFileContents.Append(messageHeader);
            sbOutFlatFileContents.Append(patientIdentification);
            sbOutFlatFileContents.Append(commonOrder);
            sbOutFlatFileContents.Append(observationRequest);

            // The message is not sent here; it is only logged with PENDING status.
            HL7MessageLog.InsertMessageLog(
                HL7MessageLog.GetMessageDataForMessageLogInsert(sbOutFlatFileContents.ToString(), 
                    MessageStatus.PENDING, hL7Interface, UpdateFunction.DALHL7BRIDGE));
        }

        /// <summary>
        /// MSH-1 is the field separator itself, followed by the encoding characters as MSH-2. A
        /// null facility ID leaves its field empty. The two separators after the time leave the
        /// security field empty.
        /// </summary>
        private static string BuildMSHSegment(HL7Interface intParms)
        {
            var segment = new StringBuilder();
            segment.Append("MSH");
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.EncodingCharacters);
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.VbecsApplicationId.Trim());
            segment.Append(intParms.FieldSeparator);
            if (intParms.VbecsFacilityId != null)
            {
                segment.Append(intParms.VbecsFacilityId.Trim());
            }
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.InterfaceApplicationId.Trim());
            segment.Append(intParms.FieldSeparator);
            if (intParms.InterfaceFacilityId != null)
            {
                segment.Append(intParms.InterfaceFacilityId.Trim());
            }
            segment.Append(intParms.FieldSeparator);
            segment.Append(GetMessageDateTime());
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.FieldSeparator);
            segment.Append(MESSAGE_TYPE);
            segment.Append(intParms.FieldSeparator);
            // The control ID is "VBECS" plus the time. "y" writes the year of the century without
            // a leading zero, so years 00 to 09 give an ID one character shorter. "ffff" adds
            // ten-thousandths of a second.
            segment.Append("VBECS" + DateTime.Now.ToString("yMMddHHmmssffff"));
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.ProcessingId);
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.VersionId.Trim());
            segment.Append(CARRIAGE_RETURN);

            return segment.ToString();
        }

        /// <summary>
        /// Every value comes from the first row. The first encoding character, the same one written
        /// into MSH-2, separates the name components.
        /// </summary>
        private static string BuildPIDSegment(HL7Interface intParms, DataTable OrderUpdate)
        {
            var segment = new StringBuilder();
            segment.Append("PID");
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.FieldSeparator);
            segment.Append(OrderUpdate.Rows[0]["VistaPatientId"].ToString());
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.FieldSeparator);
            segment.Append(OrderUpdate.Rows[0]["PatientLastName"].ToString());
            segment.Append(intParms.EncodingCharacters[0]);        //comma
            segment.Append(OrderUpdate.Rows[0]["PatientFirstName"].ToString());
            segment.Append(intParms.EncodingCharacters[0]);        //comma
            segment.Append(OrderUpdate.Rows[0]["PatientMiddleName"].ToString());
            segment.Append(intParms.EncodingCharacters[0]);        //comma
            segment.Append(OrderUpdate.Rows[0]["PatientNameSuffix"].ToString());
            segment.Append(intParms.FieldSeparator);
            segment.Append(intParms.FieldSeparator);
            // PatientDob is cast directly, so a DBNull date throws InvalidCastException.
            segment.Append(HL7DateFormat.ConvertDateTimeToHL7((DateTime)OrderUpdate.Rows[0]["PatientDob"]));
            segment.Append(intParms.FieldSeparator);
            segment.Append(OrderUpdate.Rows[0]["PatientSexCode"].ToString());
            segment.Append(CARRIAGE_RETURN);

            return segment.ToString();
        }

        /// <summary>
        /// Reads only the first row. The segment length depends on whether a canned comment is
        /// present.
        /// </summary>
        private static string BuildORCSegment(HL7Interface intParms, DataTable OrderUpdate)
        {
            var segment = new StringBuilder();

            segment.Append("ORC");									//1 ORC
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append("SC");									//2 SC
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(OrderUpdate.Rows[0]["CprsOrderNumber"].ToString());	//3 ORDER NUMBER	REPLACE
            segment.Append(intParms.EncodingCharacters[0]);			//^
            segment.Append("OR");									//	ORDERING APP.
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(OrderUpdate.Rows[0]["VbecsOrderNumber"].ToString());	//4 VBECS ORDER NUMBER OR VISTA ORDER NUMBER (5,6)	REPLACE
            segment.Append(intParms.EncodingCharacters[0]);			//^
            segment.Append("VBEC");									//	ORDERING APP.
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(OrderUpdate.Rows[0]["OrderGroupNumber"].ToString());	//5 ORDER GROUP NUMBER	REPLACE
            segment.Append(intParms.FieldSeparator);				//|

            //HL7: v_hl70038 – Order status 
            //Note: Order status if (NOT NULL) and for US government standard is stored in the 'Order Control Code
            //Reason' segment (ORC:16).
            //VBECS will send an (NW) NEW ORDER wen an order is sent to CPRS and set to (Suspended) Sequence Code
            //(OBR:7)
            //Param1: RECEIVED
            //Param2: Suspend Due to 7 Day Test
            //Param3: Suspend Due to Abnormal Results
            //Param4: IN PROCESS - Defaults when ORC message being sent, if the subdivision was started, manager causes
            //errors in CPRS
            //Param5: PENDING
            //Param6: COMPLETE - Sends an External Test Results - E3R
            //Param7: CANCELED
            //Param8: SUSPENDED – Due to a drop
            //Param9: EXPIRED – At original Component Processing
            //Param9: X – Expired
            //???CPRS Code Meanings
            //AI-ON HOLD, DISCONTINUED BY PATIENT
            //CA-CANCELED
            //CM-COMPLETE
            //DC-DISCONTINUED
            //DE-DATA ENTRY COMPLETE
            //DF-DELAYED FOR LATER
            //ES-ON CALL TO LAB
            //HD-ON HOLD, PHARMACY REASONS
            //HR-ON HOLD, RELEASED FROM FACILITY
            //IP-IN PROCESS
            //OC-ORDER CHANGED
            //OD-ON CALL
            //QS-QUESTION SENT
            //RP-REPLACED
            //RU-REVIEWED - UNRELEASED
            //SC-SCHEDULED
            //SP-SESSION PENDING
            //XX-DISCONTINUED/EDIT

            switch (OrderUpdate.Rows[0]["OrderStatusCode"].ToString())
            {
                //Param1:RECEIVED
                case "A":
                    // Status codes other than A, C, P and X append nothing, which leaves this
                    // field empty.
                    segment.Append("SC");							//6  ORDER CONTROL (SN, NR)
                    break;

                    //Param6: COMPLETE - Sends an External Test Results E3R
                case "C":
                    segment.Append("CM");							//6  COMPLETE - IN CAPRI
                    break;


                    //Param4: PENDING
                case "P":
                    segment.Append("IP");							//6 IN PROCESS - IN CAPRI
                    break;

                    //Param5: X - Expired
                case "X":
                    segment.Append("OC");							//6 OC
                    break;
            }

            // Without a canned comment the segment ends here, after the status, and none of the
            // later fields are written.
            if (OrderUpdate.Rows[0]["CannedCommentText"] == DBNull.Value)
            {
                segment.Append(CARRIAGE_RETURN);						//Diagram Line 1: Do nothing the order is NEW
                return segment.ToString();
            }

            // Each separator closes one empty field up to the DUZ, so adding or dropping one
            // shifts every field after it.
            segment.Append(intParms.FieldSeparator);				//7	(7 & 8 NOT USED)

            segment.Append(intParms.FieldSeparator);                //8	(7 & 8 NOT USED)

            segment.Append(intParms.FieldSeparator);                //9

            segment.Append(intParms.FieldSeparator);                //10

            segment.Append(intParms.FieldSeparator);                //11

            segment.Append(OrderUpdate.Rows[0]["UserDUZ"].ToString()); //11 DUZ OF PERSON ENTERING ORDER
            segment.Append(intParms.FieldSeparator);                //12

            segment.Append(intParms.FieldSeparator);                //13
            segment.Append(intParms.FieldSeparator);                //14
            segment.Append(intParms.FieldSeparator);                //15
            segment.Append(intParms.FieldSeparator);                //16
            segment.Append(intParms.FieldSeparator);                //17

            // For status X, "7" becomes the first component, ahead of the comment text.
            if (OrderUpdate.Rows[0].GetColumnValue("OrderStatusCode", (String)null) == "X")
            {
                segment.Append("7");
            }

            segment.Append(intParms.EncodingCharacters[0]);                //^
            // Carriage returns are removed because one ends a segment; an embedded one would split
            // ORC in two.
            segment.Append(OrderUpdate.Rows[0]["CannedCommentText"].ToString().Replace(CARRIAGE_RETURN, string.Empty));		// ORDER SLIP COMMENT TEXT
            segment.Append(intParms.EncodingCharacters[0]);                //^2
            segment.Append(intParms.EncodingCharacters[0]);                //^3
            segment.Append(intParms.EncodingCharacters[0]);                //^4

            if (OrderUpdate.Rows[0].GetColumnValue("OrderStatusCode", (String)null) == "X")
            {
                // The DUZ goes after the fourth component separator, with "0" passed as the
                // fallback.
                segment.Append(OrderUpdate.Rows[0].GetColumnValue("UserDUZ", "0"));			// ORC:17
            }

            segment.Append(CARRIAGE_RETURN);						//Diagram Line 1, NEW, 2: VBECS HAS REQUESTED
            return segment.ToString();
        }

        /// <summary>
        /// Reads only the first row. The set ID is the literal "1".
        /// </summary>
        private static string BuildOBRSegment(HL7Interface intParms, DataTable OrderUpdate)
        {
            var segment = new StringBuilder();

            segment.Append("OBR");								//ORC:1
            segment.Append(intParms.FieldSeparator);			//|
            segment.Append("1");
            segment.Append(intParms.FieldSeparator);			//ORC:2 | 
            segment.Append(OrderUpdate.Rows[0]["CprsOrderNumber"].ToString());                //ORC:3-SET ID - OBR
            segment.Append(intParms.EncodingCharacters[0]);     //^   REPLACE- CPRS FIELD
            segment.Append("OR");							    //^
            segment.Append(intParms.FieldSeparator);		    //|
            segment.Append(OrderUpdate.Rows[0]["VbecsOrderNumber"].ToString());	//VBECS ORDER NUMBER
            segment.Append(intParms.EncodingCharacters[0]);			//^
            segment.Append("VBEC");									//^
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(OrderUpdate.Rows[0]["CprsOrderableItemId"].ToString()); //OBR:4 VISTA OrderableItem Ien - Orderable Item?
            
            // Only the text "1" selects the component branch; any other value, including DBNull,
            // is written as an orderable test.
            if (OrderUpdate.Rows[0]["IsOrderedComponent"].ToString() == "1")
            {
                segment.Append(intParms.EncodingCharacters[0]);         //^
                segment.Append(OrderUpdate.Rows[0]["ComponentClassName"].ToString());//C^COMPONENT SHORT CODE REPLACE
                segment.Append(intParms.EncodingCharacters[0]);         //^^
                segment.Append("99VBC");								        //2, VBECS
                segment.Append(intParms.EncodingCharacters[0]);			    //^+
                segment.Append(intParms.EncodingCharacters[0]);		    //^++
                // Carriage returns are stripped here too, so the instructions cannot end the
                // segment.
                segment.Append(OrderUpdate.Rows[0]["OrderSpecialInstructions"].ToString().Replace(CARRIAGE_RETURN, string.Empty));
            }
            else
            {
                segment.Append(intParms.EncodingCharacters[0]);         //^
                segment.Append(OrderUpdate.Rows[0]["OrderableTestName"].ToString());        //OR:4 ORDERABLE TEST NAME
                segment.Append(intParms.EncodingCharacters[0]);			//^
                segment.Append("99VBC");								//*
            }

            // Nine separators lead to the lab order number. Their count fixes its field position.
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|
            segment.Append(intParms.FieldSeparator);				//|

            segment.Append(OrderUpdate.Rows[0]["LabOrderNumber"].ToString());								//OBR:13

            // The literal ";;;" always separates the lab order number from the lab test ID.
            segment.Append(";;;");									//SS
            segment.Append(OrderUpdate.Rows[0]["LabTestId"].ToString());
            segment.Append(CARRIAGE_RETURN);						//DS <R>
            return segment.ToString();
        }
    }
}
