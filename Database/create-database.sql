-- Creates the VBECS database on PostgreSQL (the stand-in for SQL Server): schema dbo, tables,
-- the stored procedures as functions dbo.<name>, and the seed data of a new site.
-- Run as the postgres superuser:  psql -v ON_ERROR_STOP=1 -f Database/create-database.sql
\set ON_ERROR_STOP 1
DO $$ BEGIN
	IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'vbecs') THEN
		CREATE ROLE vbecs LOGIN PASSWORD 'vbecs';
	END IF;
END $$;
DROP DATABASE IF EXISTS vbecs WITH (FORCE);
CREATE DATABASE vbecs OWNER vbecs;
\connect vbecs
SET ROLE vbecs;
CREATE SCHEMA dbo;

-- Row versions: changed on every update, as SQL Server's rowversion
CREATE SEQUENCE dbo.RowVersionSequence;
CREATE FUNCTION dbo.NewRowVersion() RETURNS bytea LANGUAGE sql AS $$ SELECT int8send(nextval('dbo.RowVersionSequence')) $$;
CREATE FUNCTION dbo.SetRowVersion() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
	NEW.RowVersion := dbo.NewRowVersion();
	RETURN NEW;
END $$;

-- Global configuration
CREATE TABLE dbo.VbecsGlobalConfig (
	ApplicationName varchar(50) NOT NULL,
	ParameterName varchar(50) NOT NULL,
	ParameterValue varchar(255),
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion(),
	PRIMARY KEY (ApplicationName, ParameterName));
CREATE TRIGGER VbecsGlobalConfigRowVersion BEFORE UPDATE ON dbo.VbecsGlobalConfig FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetAllVbecsGlobalConfigValue(applicationname text)
RETURNS TABLE ("ParameterName" varchar, "ParameterValue" varchar, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT ParameterName, ParameterValue, RowVersion FROM dbo.VbecsGlobalConfig WHERE ApplicationName = $1 ORDER BY ParameterName $$;

-- Divisions
CREATE TABLE dbo.VamcDivision (
	DivisionGuid uuid PRIMARY KEY,
	DivisionCode varchar(5) NOT NULL UNIQUE,
	DivisionName varchar(50) NOT NULL,
	PrinterName varchar(255));

CREATE FUNCTION dbo.spGetVbecsDivisionByCode(divisioncode text)
RETURNS TABLE ("DivisionCode" varchar, "DivisionName" varchar, "PrinterName" varchar) LANGUAGE sql AS $$
	SELECT d.DivisionCode, d.DivisionName, d.PrinterName FROM dbo.VamcDivision d WHERE d.DivisionCode = $1 $$;

-- Scheduled reports: ReportParameters is the XML of the report's parameters (ReportName, DivisionCode, ...);
-- TaskStatusCode D due, P processing, R ready
CREATE TABLE dbo.ScheduledReport (
	ScheduledReportGuid uuid PRIMARY KEY,
	ReportParameters text NOT NULL,
	TaskStatusCode char(1) NOT NULL,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER ScheduledReportRowVersion BEFORE UPDATE ON dbo.ScheduledReport FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetScheduledReports(taskstatuscode text)
RETURNS TABLE ("ScheduledReportGuid" uuid, "ReportParameters" text, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT r.ScheduledReportGuid, r.ReportParameters, r.RowVersion FROM dbo.ScheduledReport r WHERE r.TaskStatusCode = $1 $$;

CREATE FUNCTION dbo.spGetScheduledReport(scheduledreportguid uuid)
RETURNS TABLE ("ScheduledReportGuid" uuid, "ReportParameters" text, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT r.ScheduledReportGuid, r.ReportParameters, r.RowVersion FROM dbo.ScheduledReport r WHERE r.ScheduledReportGuid = $1 $$;

CREATE FUNCTION dbo.spUpdateScheduledReportStatus(scheduledreportguid uuid, taskstatuscode text, rowversion bytea)
RETURNS int LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.ScheduledReport r SET TaskStatusCode = spUpdateScheduledReportStatus.taskstatuscode
	WHERE r.ScheduledReportGuid = spUpdateScheduledReportStatus.scheduledreportguid AND r.RowVersion = spUpdateScheduledReportStatus.rowversion;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'Scheduled report % was changed by another user', scheduledreportguid;
	END IF;
	RETURN 0;
END $$;

-- End points of the services and interfaces; EndPointType names the kind of address: IpAddress, Localhost or DnsName
CREATE TABLE dbo.VbecsEndPoint (
	VbecsEndPointId int PRIMARY KEY,
	EndPointType varchar(20) NOT NULL,
	EndPointAddress varchar(255),
	EndPointPort int);

CREATE FUNCTION dbo.spGetVbecsEndPoint(vbecsendpointid int)
RETURNS TABLE ("EndPointType" varchar, "EndPointAddress" varchar, "EndPointPort" int) LANGUAGE sql AS $$
	SELECT e.EndPointType, e.EndPointAddress, e.EndPointPort FROM dbo.VbecsEndPoint e WHERE e.VbecsEndPointId = $1 $$;

-- HL7 interfaces: the messages of one come from its InterfaceApplicationId (MSH-3) to its VbecsApplicationId (MSH-5).
-- An interface is active when the Hl7Service setting Interface_<InterfaceName>_IsActive is true.
CREATE TABLE dbo.HL7Interface (
	InterfaceId int PRIMARY KEY,
	InterfaceName varchar(50) NOT NULL UNIQUE,
	EndPointId int REFERENCES dbo.VbecsEndPoint,
	InterfaceApplicationId varchar(50) NOT NULL,
	VbecsApplicationId varchar(50) NOT NULL,
	LogEventsIndicator boolean NOT NULL DEFAULT false);

CREATE FUNCTION dbo.spHL7GetInterface(interfaceid int DEFAULT NULL)
RETURNS TABLE ("InterfaceId" int, "InterfaceName" varchar, "EndPointId" int, "InterfaceApplicationId" varchar, "VbecsApplicationId" varchar,
	"InterfaceActiveIndicator" boolean, "LogEventsIndicator" boolean, "EndPointAddress" varchar, "EndPointPort" int)
LANGUAGE sql AS $$
	SELECT i.InterfaceId, i.InterfaceName, i.EndPointId, i.InterfaceApplicationId, i.VbecsApplicationId,
		COALESCE((SELECT c.ParameterValue::boolean FROM dbo.VbecsGlobalConfig c
			WHERE c.ApplicationName = 'Hl7Service' AND c.ParameterName = 'Interface_' || i.InterfaceName || '_IsActive'), false),
		i.LogEventsIndicator, e.EndPointAddress, e.EndPointPort
	FROM dbo.HL7Interface i LEFT JOIN dbo.VbecsEndPoint e ON e.VbecsEndPointId = i.EndPointId
	WHERE $1 IS NULL OR i.InterfaceId = $1 ORDER BY i.InterfaceId $$;

-- HL7 message log: the messages VBECS sends and the acknowledgments it gets.
-- MessageStatusCode R ready, P pending (both wait to be sent), C complete, E error
CREATE TABLE dbo.HL7MessageLog (
	MessageLogId serial PRIMARY KEY,
	MessageControlId varchar(50) NOT NULL,
	InterfaceId int NOT NULL REFERENCES dbo.HL7Interface,
	MessageStream text NOT NULL,
	MessageStatusCode char(1) NOT NULL,
	TransmitCount int NOT NULL DEFAULT 0,
	AckMessageControlId varchar(50),
	MessageErrorText text,
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int);

CREATE FUNCTION dbo.spHL7InsertMessageLog(messagecontrolid text, interfaceid int, messagestream text, messagestatuscode text,
	lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.HL7MessageLog (MessageControlId, InterfaceId, MessageStream, MessageStatusCode, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7GetPendingTransmissionMessages()
RETURNS TABLE ("InterfaceId" int, "MessageStream" text, "TransmitCount" int) LANGUAGE sql AS $$
	SELECT l.InterfaceId, l.MessageStream, l.TransmitCount FROM dbo.HL7MessageLog l
	WHERE l.MessageStatusCode IN ('R', 'P') ORDER BY l.MessageLogId LIMIT 1 $$;

CREATE FUNCTION dbo.spHL7InsertAckMessageControlId(messagecontrolid text, ackmessagecontrolid text, messagestatuscode text,
	interfacename text, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	UPDATE dbo.HL7MessageLog l SET AckMessageControlId = $2, MessageStatusCode = $3, LastUpdateUser = $5, LastUpdateFunctionId = $6
	WHERE l.MessageControlId = $1 AND l.InterfaceId = (SELECT i.InterfaceId FROM dbo.HL7Interface i WHERE i.InterfaceName = $4);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7UpdateMessageStatus(messagestatuscode text, messagecontrolid text, transmitcount int,
	lastupdateuser text, lastupdatefunctionid int, messageerrortext text DEFAULT NULL)
RETURNS int LANGUAGE sql AS $$
	UPDATE dbo.HL7MessageLog l SET MessageStatusCode = $1, TransmitCount = $3, LastUpdateUser = $4, LastUpdateFunctionId = $5, MessageErrorText = $6
	WHERE l.MessageControlId = $2;
	SELECT 0 $$;

-- Patients, as VistA knows them (VistaPatientId is VistA's DFN)
CREATE TABLE dbo.Patient (
	PatientGuid uuid PRIMARY KEY,
	VistaPatientId varchar(20) UNIQUE,
	PatientIcn varchar(20),
	PatientLastName varchar(35) NOT NULL,
	PatientFirstName varchar(35),
	PatientMiddleName varchar(35),
	PatientNameSuffix varchar(10),
	PatientDob timestamp,
	PatientDobCode varchar(1),
	PatientSsn varchar(9),
	SsnPseudoIndicator boolean NOT NULL DEFAULT false,
	PatientSexCode varchar(1),
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER PatientRowVersion BEFORE UPDATE ON dbo.Patient FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spHL7GetPatient(patienticn text DEFAULT NULL, vistapatientid text DEFAULT NULL)
RETURNS TABLE ("PatientGuid" uuid, "PatientIcn" varchar, "PatientFirstName" varchar, "PatientLastName" varchar, "PatientMiddleName" varchar,
	"PatientNameSuffix" varchar, "PatientDob" timestamp, "PatientSsn" varchar, "SsnPseudoIndicator" boolean, "PatientSexCode" varchar)
LANGUAGE sql AS $$
	SELECT p.PatientGuid, p.PatientIcn, p.PatientFirstName, p.PatientLastName, p.PatientMiddleName, p.PatientNameSuffix, p.PatientDob,
		p.PatientSsn, p.SsnPseudoIndicator, p.PatientSexCode
	FROM dbo.Patient p WHERE p.PatientIcn = $1 OR p.VistaPatientId = $2 $$;

-- Treatments of a patient; orders of a patient (one order group of CPRS), the tests VBECS offers, the specimens and the ordered tests
CREATE TABLE dbo.PatientTreatment (
	PatientTreatmentGuid uuid PRIMARY KEY,
	PatientGuid uuid NOT NULL REFERENCES dbo.Patient,
	PatientTreatingFacility varchar(10),
	PatientLocation varchar(50),
	PatientRoomBed varchar(20),
	InPatientIndicator boolean NOT NULL,
	PatientAdmittingDiagnosis varchar(100));

CREATE TABLE dbo.PatientOrder (
	PatientOrderGuid uuid PRIMARY KEY,
	PatientGuid uuid NOT NULL REFERENCES dbo.Patient,
	PatientTreatmentGuid uuid REFERENCES dbo.PatientTreatment,
	OrderGroupNumber varchar(30) NOT NULL,
	OrderingProviderId varchar(20),
	OrderingProviderLastName varchar(35),
	OrderingProviderFirstName varchar(35),
	DivisionCode varchar(5),
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER PatientOrderRowVersion BEFORE UPDATE ON dbo.PatientOrder FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

-- BloodTestPanelName: the panel of an instrument's results for the test
CREATE TABLE dbo.OrderableTest (
	OrderableTestId int PRIMARY KEY,
	OrderableTestName varchar(50) NOT NULL,
	BloodTestPanelName varchar(30));

CREATE TABLE dbo.PatientSpecimen (
	PatientSpecimenGuid uuid PRIMARY KEY,
	PatientGuid uuid NOT NULL REFERENCES dbo.Patient,
	SpecimenUid varchar(15) NOT NULL,
	DivisionCode varchar(5));

-- TaskStatusCode as the scheduled reports' (D due, P processing, R ready, A available)
CREATE TABLE dbo.OrderedTest (
	OrderedTestGuid uuid PRIMARY KEY,
	PatientOrderGuid uuid NOT NULL REFERENCES dbo.PatientOrder,
	OrderableTestId int NOT NULL REFERENCES dbo.OrderableTest,
	CprsOrderNumber varchar(30),
	PatientSpecimenGuid uuid REFERENCES dbo.PatientSpecimen,
	OrderStatusCode char(1),
	TaskStatusCode char(1),
	DivisionCode varchar(5),
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER OrderedTestRowVersion BEFORE UPDATE ON dbo.OrderedTest FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

-- Orders from CPRS (the CPRS parser): what a CPRS orderable item orders (OrderTypeId 1, 7-10 a test, 2-6 and 11 a
-- component), the patient's treatments, ordered components, demographic changes and previous results
CREATE TABLE dbo.ComponentClass (
	ComponentClassId int PRIMARY KEY,
	ComponentClassName varchar(50) NOT NULL);

CREATE TABLE dbo.CprsOrderableItem (
	CprsOrderableItemId int PRIMARY KEY,
	CprsOrderableItemName varchar(50) NOT NULL,
	OrderTypeId int NOT NULL,
	OrderableTestId int REFERENCES dbo.OrderableTest,
	ComponentClassId int REFERENCES dbo.ComponentClass);

CREATE TABLE dbo.OrderedComponent (
	OrderedComponentGuid uuid PRIMARY KEY,
	PatientOrderGuid uuid NOT NULL REFERENCES dbo.PatientOrder,
	ComponentClassId int NOT NULL REFERENCES dbo.ComponentClass,
	CprsOrderNumber varchar(30),
	RequiredUnitQuantity int,
	PatientSpecimenGuid uuid REFERENCES dbo.PatientSpecimen,
	OrderStatusCode char(1),
	TaskStatusCode char(1),
	DivisionCode varchar(5),
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int);

CREATE TABLE dbo.PatientChange (
	PatientChangeGuid uuid PRIMARY KEY,
	PatientChangeStatusCode char(1) NOT NULL,
	FromPatientGuid uuid, ToPatientGuid uuid,
	FromPatientIcn varchar(20), ToPatientIcn varchar(20),
	FromPatientFirstName varchar(35), ToPatientFirstName varchar(35),
	FromPatientLastName varchar(35), ToPatientLastName varchar(35),
	FromPatientMiddleName varchar(35), ToPatientMiddleName varchar(35),
	FromPatientNameSuffix varchar(10), ToPatientNameSuffix varchar(10),
	FromPatientDob timestamp, ToPatientDob timestamp,
	FromPatientSsn varchar(9), ToPatientSsn varchar(9),
	FromSsnPseudoIndicator boolean, ToSsnPseudoIndicator boolean,
	FromPatientSexCode varchar(1), ToPatientSexCode varchar(1),
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int);

CREATE TABLE dbo.PatientTest (
	PatientTestGuid uuid PRIMARY KEY,
	PatientGuid uuid NOT NULL REFERENCES dbo.Patient,
	TestName varchar(50),
	TestResult varchar(50),
	TestUnits varchar(20),
	TestDate timestamp);

CREATE FUNCTION dbo.spGetOrderableTestIDOrComponentClassIDFromCPRSOrderableItemID(cprsorderableitemid int)
RETURNS TABLE ("OrderableTestId" int, "ComponentClassId" int, "OrderTypeId" int) LANGUAGE sql AS $$
	SELECT i.OrderableTestId, i.ComponentClassId, i.OrderTypeId FROM dbo.CprsOrderableItem i WHERE i.CprsOrderableItemId = $1 $$;

CREATE FUNCTION dbo.spHL7GetPatientTreatment(patientguid uuid, patienttreatingfacility text, patientlocation text, patientroombed text,
	inpatientindicator boolean, patientadmittingdiagnosis text)
RETURNS TABLE ("PatientTreatmentGuid" uuid) LANGUAGE sql AS $$
	SELECT t.PatientTreatmentGuid FROM dbo.PatientTreatment t
	WHERE t.PatientGuid = $1 AND t.PatientTreatingFacility IS NOT DISTINCT FROM $2 AND t.PatientLocation IS NOT DISTINCT FROM $3
		AND t.PatientRoomBed IS NOT DISTINCT FROM $4 AND t.InPatientIndicator = $5 AND t.PatientAdmittingDiagnosis IS NOT DISTINCT FROM $6 $$;

CREATE FUNCTION dbo.spHL7GetPatientOrderbyOrderGroupNumber(ordergroupnumber text)
RETURNS TABLE ("PatientOrderGuid" uuid, "PatientGuid" uuid, "OrderGroupNumber" varchar) LANGUAGE sql AS $$
	SELECT o.PatientOrderGuid, o.PatientGuid, o.OrderGroupNumber FROM dbo.PatientOrder o WHERE o.OrderGroupNumber = $1 $$;

CREATE FUNCTION dbo.spHL7InsertPatient(patientguid uuid, vistapatientid text, patienticn text, patientlastname text, patientfirstname text,
	patientmiddlename text, patientnamesuffix text, patientdob timestamp, patientdobcode text, patientssn text, ssnpseudoindicator boolean,
	patientsexcode text, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.Patient (PatientGuid, VistaPatientId, PatientIcn, PatientLastName, PatientFirstName, PatientMiddleName, PatientNameSuffix,
		PatientDob, PatientDobCode, PatientSsn, SsnPseudoIndicator, PatientSexCode, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7UpdatePatient(vistapatientid text, patienticn text, patientlastname text, patientfirstname text,
	patientmiddlename text, patientnamesuffix text, patientdob timestamp, patientdobcode text, patientssn text, ssnpseudoindicator boolean,
	patientsexcode text, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	UPDATE dbo.Patient p SET PatientIcn = $2, PatientLastName = $3, PatientFirstName = $4, PatientMiddleName = $5, PatientNameSuffix = $6,
		PatientDob = $7, PatientDobCode = $8, PatientSsn = $9, SsnPseudoIndicator = $10, PatientSexCode = $11, LastUpdateUser = $12,
		LastUpdateFunctionId = $13
	WHERE p.VistaPatientId = $1;
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7InsertPatientChange(patientchangeguid uuid, patientchangestatuscode text, frompatientguid uuid, topatientguid uuid,
	frompatienticn text, frompatientfirstname text, frompatientlastname text, frompatientmiddlename text, frompatientnamesuffix text,
	frompatientdob timestamp, frompatientssn text, fromssnpseudoindicator boolean, frompatientsexcode text,
	topatienticn text, topatientfirstname text, topatientlastname text, topatientmiddlename text, topatientnamesuffix text,
	topatientdob timestamp, topatientssn text, tossnpseudoindicator boolean, topatientsexcode text,
	lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PatientChange VALUES ($1, $2, $3, $4, $5, $14, $6, $15, $7, $16, $8, $17, $9, $18, $10, $19, $11, $20, $12, $21, $13, $22, $23, $24);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7InsertPatientTreatment(patienttreatmentguid uuid, patientguid uuid, patienttreatingfacility text, patientlocation text,
	patientroombed text, inpatientindicator boolean, patientadmittingdiagnosis text)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PatientTreatment VALUES ($1, $2, $3, $4, $5, $6, $7);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7UpdatePatientOrder(patientorderguid uuid, patientguid uuid, patienttreatmentguid uuid, ordergroupnumber text,
	orderingproviderid text, orderingproviderlastname text, orderingproviderfirstname text, divisioncode text, lastupdateuser text,
	lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PatientOrder (PatientOrderGuid, PatientGuid, PatientTreatmentGuid, OrderGroupNumber, OrderingProviderId,
		OrderingProviderLastName, OrderingProviderFirstName, DivisionCode, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10)
	ON CONFLICT (PatientOrderGuid) DO UPDATE SET PatientTreatmentGuid = $3, OrderingProviderId = $5, OrderingProviderLastName = $6,
		OrderingProviderFirstName = $7, LastUpdateUser = $9, LastUpdateFunctionId = $10;
	SELECT 0 $$;

-- An ordered test or component is inserted, or its status updated when it exists
CREATE FUNCTION dbo.spHL7UpdateOrderedTest(orderedtestguid uuid, patientorderguid uuid, orderabletestid int, cprsordernumber text,
	orderstatuscode text, taskstatuscode text, divisioncode text, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.OrderedTest (OrderedTestGuid, PatientOrderGuid, OrderableTestId, CprsOrderNumber, OrderStatusCode, TaskStatusCode,
		DivisionCode, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9)
	ON CONFLICT (OrderedTestGuid) DO UPDATE SET OrderStatusCode = $5, TaskStatusCode = $6, LastUpdateUser = $8, LastUpdateFunctionId = $9;
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7UpdateOrderedComponent(orderedcomponentguid uuid, patientorderguid uuid, componentclassid int, cprsordernumber text,
	requiredunitquantity int, orderstatuscode text, taskstatuscode text, divisioncode text, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.OrderedComponent (OrderedComponentGuid, PatientOrderGuid, ComponentClassId, CprsOrderNumber, RequiredUnitQuantity,
		OrderStatusCode, TaskStatusCode, DivisionCode, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10)
	ON CONFLICT (OrderedComponentGuid) DO UPDATE SET RequiredUnitQuantity = $5, OrderStatusCode = $6, TaskStatusCode = $7, LastUpdateUser = $9,
		LastUpdateFunctionId = $10;
	SELECT 0 $$;

CREATE FUNCTION dbo.spGetOrderedTestbyCprsOrderNumber(cprsordernumber text)
RETURNS TABLE ("OrderedTestGuid" uuid, "PatientOrderGuid" uuid, "OrderableTestId" int, "CprsOrderNumber" varchar, "OrderStatusCode" text,
	"TaskStatusCode" text, "DivisionCode" varchar, "LastUpdateUser" varchar, "LastUpdateFunctionId" int) LANGUAGE sql AS $$
	SELECT t.OrderedTestGuid, t.PatientOrderGuid, t.OrderableTestId, t.CprsOrderNumber, t.OrderStatusCode, t.TaskStatusCode, t.DivisionCode,
		t.LastUpdateUser, t.LastUpdateFunctionId
	FROM dbo.OrderedTest t WHERE t.CprsOrderNumber = $1 $$;

CREATE FUNCTION dbo.spGetOrderedComponentbyCprsOrderNumber(cprsordernumber text)
RETURNS TABLE ("OrderedComponentGuid" uuid, "PatientOrderGuid" uuid, "ComponentClassId" int, "CprsOrderNumber" varchar,
	"RequiredUnitQuantity" int, "OrderStatusCode" text, "TaskStatusCode" text, "DivisionCode" varchar, "LastUpdateUser" varchar,
	"LastUpdateFunctionId" int) LANGUAGE sql AS $$
	SELECT c.OrderedComponentGuid, c.PatientOrderGuid, c.ComponentClassId, c.CprsOrderNumber, c.RequiredUnitQuantity, c.OrderStatusCode,
		c.TaskStatusCode, c.DivisionCode, c.LastUpdateUser, c.LastUpdateFunctionId
	FROM dbo.OrderedComponent c WHERE c.CprsOrderNumber = $1 $$;

CREATE FUNCTION dbo.spHL7UpdatePatientTest(patienttestguid uuid, patientguid uuid, testname text, testresult text, testunits text, testdate timestamp)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PatientTest VALUES ($1, $2, $3, $4, $5, $6);
	SELECT 0 $$;

-- Results of the blood-bank instruments (the auto-instrument parser): blood units, units assigned to ordered components
-- (crossmatches), VBECS users (the techs), the instruments' test types, the pending tests a user reviews, and the
-- records users hold locked
CREATE TABLE dbo.BloodUnit (
	BloodUnitGuid uuid PRIMARY KEY,
	EyeReadableUnitId varchar(20) NOT NULL,
	DivisionCode varchar(5) NOT NULL);

CREATE TABLE dbo.OrderedUnit (
	OrderedUnitGuid uuid PRIMARY KEY,
	OrderedComponentGuid uuid NOT NULL REFERENCES dbo.OrderedComponent,
	BloodUnitGuid uuid NOT NULL REFERENCES dbo.BloodUnit,
	OrderedTestGuid uuid REFERENCES dbo.OrderedTest);

CREATE TABLE dbo.VbecsUser (
	VbecsUserId varchar(30) PRIMARY KEY,
	UserName varchar(50),
	UserEmail varchar(100),
	RecordStatusCode char(1) NOT NULL DEFAULT 'A');

-- AntigenTestTypeId: the second test type a result gives (an ABO/Rh interpretation also gives the Rh interpretation)
CREATE TABLE dbo.BloodTestType (
	BloodTestTypeId int PRIMARY KEY,
	BloodTestPanelName varchar(30) NOT NULL,
	BloodTestName varchar(30) NOT NULL,
	OrderableTestId int REFERENCES dbo.OrderableTest,
	AntigenTestTypeId int);

CREATE TABLE dbo.PendingBloodUnitTest (
	PendingBloodUnitTestId serial PRIMARY KEY,
	BloodUnitTestGuid uuid, BloodUnitGuid uuid, BloodTestTypeId int NOT NULL, BloodUnitId varchar(20), TestDate timestamp,
	TestTechId varchar(30), TestResultId varchar(10), AutoInstrumentComments varchar(255), OrderedTestGuid uuid, OrderedComponentGuid uuid,
	AutoInstrumentName varchar(50), DivisionCode varchar(5), PendingTestStatusId int NOT NULL, UnitResultSetGuid uuid, OrderedUnitGuid uuid,
	LastUpdateUser varchar(50), LastUpdateFunctionId int);

CREATE TABLE dbo.PendingSpecimenTest (
	PendingSpecimenTestId serial PRIMARY KEY,
	OrderedTestGuid uuid, PatientSpecimenGuid uuid, BloodTestTypeId int NOT NULL, TestDate timestamp, TestTechId varchar(30),
	TestResultId varchar(10), AutoInstrumentName varchar(50), AutoInstrumentComments varchar(255), DivisionCode varchar(5),
	PendingTestStatusId int NOT NULL, SpecimenResultSetGuid uuid, LastUpdateUser varchar(50), LastUpdateFunctionId int);

CREATE TABLE dbo.VbecsLock (
	LockGuid uuid PRIMARY KEY,
	LockRecordGuid uuid NOT NULL,
	DivisionCode varchar(5) NOT NULL,
	VbecsUserId varchar(30));

CREATE FUNCTION dbo.spGetBloodUnitsByUnitId(unitid text, divisioncode text)
RETURNS TABLE ("BloodUnitGuid" uuid, "EyeReadableUnitId" varchar) LANGUAGE sql AS $$
	SELECT u.BloodUnitGuid, u.EyeReadableUnitId FROM dbo.BloodUnit u WHERE u.EyeReadableUnitId = $1 AND u.DivisionCode = $2 $$;

CREATE FUNCTION dbo.spHL7GetXMBySpecimenUIDAndUnitID(specimenuid text, eyereadableunitid text, divisioncode text)
RETURNS TABLE ("BloodUnitGuid" uuid, "OrderableTestId" int, "OrderedTestGuid" uuid, "OrderedUnitGuid" uuid, "OrderedComponentGuid" uuid,
	"PatientSpecimenGuid" uuid, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT u.BloodUnitGuid, t.OrderableTestId, t.OrderedTestGuid, ou.OrderedUnitGuid, ou.OrderedComponentGuid, c.PatientSpecimenGuid, t.RowVersion
	FROM dbo.OrderedUnit ou
	JOIN dbo.BloodUnit u ON u.BloodUnitGuid = ou.BloodUnitGuid
	JOIN dbo.OrderedComponent c ON c.OrderedComponentGuid = ou.OrderedComponentGuid
	JOIN dbo.PatientSpecimen s ON s.PatientSpecimenGuid = c.PatientSpecimenGuid
	LEFT JOIN dbo.OrderedTest t ON t.OrderedTestGuid = ou.OrderedTestGuid
	WHERE s.SpecimenUid = $1 AND u.EyeReadableUnitId = $2 AND u.DivisionCode = $3 $$;

CREATE FUNCTION dbo.spHL7GetOrderedTestBySpecimenUIDAndTestName(specimenuid text, testpanelname text, divisioncode text, bloodtestname text DEFAULT NULL)
RETURNS TABLE ("OrderableTestName" varchar, "OrderedTestGuid" uuid, "PatientSpecimenGuid" uuid, "RowVersion" bytea, "OrderableTestId" int,
	"TaskStatusCode" text) LANGUAGE sql AS $$
	SELECT o.OrderableTestName, t.OrderedTestGuid, t.PatientSpecimenGuid, t.RowVersion, t.OrderableTestId, t.TaskStatusCode::text
	FROM dbo.OrderedTest t
	JOIN dbo.OrderableTest o ON o.OrderableTestId = t.OrderableTestId
	JOIN dbo.PatientSpecimen s ON s.PatientSpecimenGuid = t.PatientSpecimenGuid
	WHERE s.SpecimenUid = $1 AND o.BloodTestPanelName = $2 AND t.DivisionCode = $3 AND t.OrderStatusCode IS DISTINCT FROM 'X'
		AND ($4 IS NULL OR EXISTS (SELECT 1 FROM dbo.BloodTestType b WHERE b.OrderableTestId = t.OrderableTestId AND b.BloodTestName = $4)) $$;

-- A tech id matches the users whose id starts with it; only active users unless all are searched
CREATE FUNCTION dbo.spHL7GetVbecsUserWithVariableLengthID(vbecsuserid text, searchallusers boolean)
RETURNS TABLE ("VbecsUserId" varchar, "UserEmail" varchar) LANGUAGE sql AS $$
	SELECT u.VbecsUserId, u.UserEmail FROM dbo.VbecsUser u
	WHERE upper(u.VbecsUserId) LIKE upper($1) || '%' AND ($2 OR u.RecordStatusCode = 'A') $$;

CREATE FUNCTION dbo.spHL7GetBloodTestTypeMapping(bloodtestpanelname text, bloodtestname text, orderabletestid int DEFAULT NULL)
RETURNS TABLE ("BloodTestTypeId" int, "AntigenTestTypeId" int) LANGUAGE sql AS $$
	SELECT b.BloodTestTypeId, b.AntigenTestTypeId FROM dbo.BloodTestType b
	WHERE b.BloodTestPanelName = $1 AND b.BloodTestName = $2 AND (b.OrderableTestId IS NULL OR $3 IS NULL OR b.OrderableTestId = $3) $$;

CREATE FUNCTION dbo.spHL7GetPendingBloodUnitTest(bloodunitid text, divisioncode text, pendingteststatusid int, bloodtesttypeid int)
RETURNS TABLE ("PendingBloodUnitTestId" int) LANGUAGE sql AS $$
	SELECT p.PendingBloodUnitTestId FROM dbo.PendingBloodUnitTest p
	WHERE p.BloodUnitId = $1 AND p.DivisionCode = $2 AND p.PendingTestStatusId = $3 AND p.BloodTestTypeId = $4 $$;

CREATE FUNCTION dbo.spHL7GetPendingSpecimenTest(specimenuid text, divisioncode text, pendingteststatusid int, bloodtesttypeid int)
RETURNS TABLE ("PendingSpecimenTestId" int) LANGUAGE sql AS $$
	SELECT p.PendingSpecimenTestId FROM dbo.PendingSpecimenTest p JOIN dbo.PatientSpecimen s ON s.PatientSpecimenGuid = p.PatientSpecimenGuid
	WHERE s.SpecimenUid = $1 AND p.DivisionCode = $2 AND p.PendingTestStatusId = $3 AND p.BloodTestTypeId = $4 $$;

CREATE FUNCTION dbo.spHL7InsertPendingBloodUnitTest(bloodunittestguid uuid, bloodunitguid uuid, bloodtesttypeid int, bloodunitid text,
	testdate timestamp, testtechid text, testresultid text, autoinstrumentcomments text, orderedtestguid uuid, orderedcomponentguid uuid,
	autoinstrumentname text, divisioncode text, pendingteststatusid int, unitresultsetguid uuid, orderedunitguid uuid, lastupdateuser text,
	lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PendingBloodUnitTest (BloodUnitTestGuid, BloodUnitGuid, BloodTestTypeId, BloodUnitId, TestDate, TestTechId, TestResultId,
		AutoInstrumentComments, OrderedTestGuid, OrderedComponentGuid, AutoInstrumentName, DivisionCode, PendingTestStatusId, UnitResultSetGuid,
		OrderedUnitGuid, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17);
	SELECT 0 $$;

CREATE FUNCTION dbo.spHL7InsertPendingSpecimenTest(orderedtestguid uuid, patientspecimenguid uuid, bloodtesttypeid int, testdate timestamp,
	testtechid text, testresultid text, autoinstrumentname text, autoinstrumentcomments text, divisioncode text, pendingteststatusid int,
	specimenresultsetguid uuid, lastupdateuser text, lastupdatefunctionid int)
RETURNS int LANGUAGE sql AS $$
	INSERT INTO dbo.PendingSpecimenTest (OrderedTestGuid, PatientSpecimenGuid, BloodTestTypeId, TestDate, TestTechId, TestResultId,
		AutoInstrumentName, AutoInstrumentComments, DivisionCode, PendingTestStatusId, SpecimenResultSetGuid, LastUpdateUser, LastUpdateFunctionId)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13);
	SELECT 0 $$;

CREATE FUNCTION dbo.spUpdateOrderedTestTaskStatus(orderedtestguid uuid, rowversion bytea, taskstatuscode text, lastupdateuser text,
	lastupdatefunctionid int)
RETURNS int LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.OrderedTest t SET TaskStatusCode = spUpdateOrderedTestTaskStatus.taskstatuscode,
		LastUpdateUser = spUpdateOrderedTestTaskStatus.lastupdateuser, LastUpdateFunctionId = spUpdateOrderedTestTaskStatus.lastupdatefunctionid
	WHERE t.OrderedTestGuid = spUpdateOrderedTestTaskStatus.orderedtestguid AND t.RowVersion = spUpdateOrderedTestTaskStatus.rowversion;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'Ordered test % was changed by another user', orderedtestguid;
	END IF;
	RETURN 0;
END $$;

CREATE FUNCTION dbo.spHL7GetLockCount(lockrecordguids text, divisioncode text)
RETURNS int LANGUAGE sql AS $$
	SELECT count(*)::int FROM dbo.VbecsLock l WHERE l.LockRecordGuid::text = ANY (string_to_array($1, ',')) AND l.DivisionCode = $2 $$;

-- The last order number VBECS gave
CREATE TABLE dbo.VbecsOrderNumber (
	VbecsOrderNumber int NOT NULL,
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int);

CREATE FUNCTION dbo.spHL7GetNextVbecsOrderNumber(lastupdateuser text, lastupdatefunctionid int)
RETURNS TABLE ("VbecsOrderNumber" int) LANGUAGE sql AS $$
	UPDATE dbo.VbecsOrderNumber SET VbecsOrderNumber = VbecsOrderNumber + 1, LastUpdateUser = $1, LastUpdateFunctionId = $2
	RETURNING VbecsOrderNumber $$;

-- Seed data
INSERT INTO dbo.VbecsGlobalConfig (ApplicationName, ParameterName, ParameterValue) VALUES
	('ReportScheduler', 'TimeOut', '5'),
	('Hl7Service', 'VBECS_EmailAlertAddress', 'vbecs.hl7.admin@example.org'),
	('Hl7Service', 'VBECS_AckTimeout', '10'),
	('Hl7Service', 'VBECS_ReTransmitAttempts', '3'),
	('Hl7Service', 'VBECS_EndPoint', '3'),
	('Hl7Service', 'PatientLastNameMaximumLength', '35'),
	('Hl7Service', 'PatientFullNameMaximumLength', '60'),
	('Hl7Service', 'Interface_CPRS_IsActive', 'true'),
	('Hl7Service', 'Interface_BCE_COTS_IsActive', 'true'),
	('Hl7Service', 'Interface_Auto_Instrument_IsActive', 'true'),
	('Hl7Service', 'Interface_Patient_Update_IsActive', 'true'),
	('Hl7Service', 'Interface_Patient_Merge_IsActive', 'true');
-- 1 CPRS and 2 BCE COTS receive what the HL7 Dispatcher sends; 3 is the HL7 Listener's (Hl7Service VBECS_EndPoint)
INSERT INTO dbo.VbecsEndPoint VALUES
	(1, 'IpAddress', '127.0.0.1', 5101),
	(2, 'IpAddress', '127.0.0.1', 5102),
	(3, 'IpAddress', '127.0.0.1', 5100);
INSERT INTO dbo.HL7Interface VALUES
	(1, 'CPRS', 1, 'OERR', 'VBECS', true),
	(2, 'BCE_COTS', 2, 'BCE', 'VBECS', true),
	(3, 'Auto_Instrument', NULL, 'IM', 'VBECS', true),
	(4, 'Patient_Update', NULL, 'VAFC PIMS', 'VBECS', true),
	(5, 'Patient_Merge', NULL, 'MPIF TRIGGER', 'VBECS', true);
INSERT INTO dbo.VbecsOrderNumber VALUES (0, NULL, NULL);
INSERT INTO dbo.OrderableTest VALUES
	(1, 'ABO/Rh', 'AntiD1AndAntiD2'),
	(2, 'ABS', 'AntibodyScreen'),
	(3, 'TAS', 'TypeAndScreen'),
	(4, 'DAT', NULL),
	(9, 'XM', 'CrossMatch');
INSERT INTO dbo.ComponentClass VALUES
	(1, 'RBC'),
	(2, 'FFP'),
	(3, 'PLT'),
	(4, 'CRYO'),
	(5, 'WB');
INSERT INTO dbo.CprsOrderableItem VALUES
	(1, 'TYPE & SCREEN', 1, 3, NULL),
	(2, 'ABO/RH', 8, 1, NULL),
	(3, 'ANTIBODY SCREEN', 7, 2, NULL),
	(4, 'DIRECT ANTIGLOBULIN TEST', 10, 4, NULL),
	(10, 'RED BLOOD CELLS', 3, NULL, 1),
	(11, 'FRESH FROZEN PLASMA', 3, NULL, 2),
	(12, 'PLATELETS', 3, NULL, 3),
	(13, 'CRYOPRECIPITATE', 3, NULL, 4),
	(14, 'WHOLE BLOOD', 3, NULL, 5);
INSERT INTO dbo.BloodTestType VALUES
	(1, 'TypeAndScreen', 'AntiA', 3, NULL),
	(2, 'TypeAndScreen', 'AntiB', 3, NULL),
	(3, 'TypeAndScreen', 'AntiD', 3, NULL),
	(4, 'TypeAndScreen', 'A1Cells', 3, NULL),
	(5, 'TypeAndScreen', 'BCells', 3, NULL),
	(6, 'TypeAndScreen', 'ABORhInterp', 3, 7),
	(7, 'TypeAndScreen', 'RhInterp', 3, NULL),
	(8, 'TypeAndScreen', 'ScreenCell1', 3, NULL),
	(9, 'TypeAndScreen', 'ScreenCell2', 3, NULL),
	(10, 'TypeAndScreen', 'ScreenInterp', 3, NULL),
	(11, 'AntiD1AndAntiD2', 'AntiA', 1, NULL),
	(12, 'AntiD1AndAntiD2', 'AntiB', 1, NULL),
	(13, 'AntiD1AndAntiD2', 'AntiD', 1, NULL),
	(14, 'AntiD1AndAntiD2', 'ABORhInterp', 1, 15),
	(15, 'AntiD1AndAntiD2', 'RhInterp', 1, NULL),
	(21, 'UnitAboRh', 'AntiA', NULL, NULL),
	(22, 'UnitAboRh', 'AntiB', NULL, NULL),
	(23, 'UnitAboRh', 'AntiD', NULL, NULL),
	(24, 'UnitAboRh', 'ABORhInterp', NULL, 25),
	(25, 'UnitAboRh', 'RhInterp', NULL, NULL),
	(31, 'CrossMatch', 'IS', 9, NULL),
	(32, 'CrossMatch', 'AHG', 9, NULL),
	(33, 'CrossMatch', 'XMInterp', 9, NULL);
