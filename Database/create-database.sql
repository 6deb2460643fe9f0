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
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion(),
	PRIMARY KEY (ApplicationName, ParameterName));
CREATE TRIGGER VbecsGlobalConfigRowVersion BEFORE UPDATE ON dbo.VbecsGlobalConfig FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetAllVbecsGlobalConfigValue(applicationname text)
RETURNS TABLE ("ParameterName" varchar, "ParameterValue" varchar, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT ParameterName, ParameterValue, RowVersion FROM dbo.VbecsGlobalConfig WHERE ApplicationName = $1 ORDER BY ParameterName $$;

-- The update functions check the row version the caller read, as SQL Server's rowversion would
CREATE FUNCTION dbo.spUpdateVbecsGlobalConfig(applicationname text, parametername text, rowversion bytea, parametervalue text DEFAULT NULL,
	lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.VbecsGlobalConfig c SET ParameterValue = $4, LastUpdateFunctionId = $5, LastUpdateUser = $6, LastUpdateDate = $7
	WHERE c.ApplicationName = $1 AND c.ParameterName = $2 AND c.RowVersion = $3;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The setting % of % was changed by another user', $2, $1;
	END IF;
	RETURN true;
END $$;

-- Divisions: ServiceTypeIndicator full service (or transfusion only), DaylightSavingsTypeId 2 observes daylight saving
-- time (1 not), RecordStatusCode A active (defined) or I inactive (undefined)
CREATE TABLE dbo.VamcDivision (
	DivisionGuid uuid PRIMARY KEY,
	DivisionCode varchar(5) NOT NULL UNIQUE,
	DivisionName varchar(50) NOT NULL,
	PrinterName varchar(255),
	FacilityGuid uuid,
	LocalSupplierGuid uuid,
	AccessionAreaId int,
	ServiceTypeIndicator boolean NOT NULL DEFAULT false,
	LabelPrinterUseIndicator boolean NOT NULL DEFAULT false,
	LabelPrinterEndPointId int,
	TimeZoneId char(1),
	DaylightSavingsTypeId smallint,
	LockInactivityTimeoutMin int,
	InvoiceTemplateText text,
	RecordStatusCode char(1) NOT NULL DEFAULT 'A',
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER VamcDivisionRowVersion BEFORE UPDATE ON dbo.VamcDivision FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetVbecsDivisionByCode(divisioncode text)
RETURNS TABLE ("DivisionCode" varchar, "DivisionName" varchar, "PrinterName" varchar, "TimeZoneId" text, "DaylightSavingsTypeId" smallint)
LANGUAGE sql AS $$
	SELECT d.DivisionCode, d.DivisionName, d.PrinterName, d.TimeZoneId::text, d.DaylightSavingsTypeId FROM dbo.VamcDivision d
	WHERE d.DivisionCode = $1 $$;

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
	VbecsEndPointId int GENERATED BY DEFAULT AS IDENTITY (START WITH 100) PRIMARY KEY,
	EndPointType varchar(20) NOT NULL,
	EndPointAddress varchar(255),
	EndPointPort int,
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER VbecsEndPointRowVersion BEFORE UPDATE ON dbo.VbecsEndPoint FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetVbecsEndPoint(vbecsendpointid int)
RETURNS TABLE ("EndPointType" varchar, "EndPointAddress" varchar, "EndPointPort" int, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT e.EndPointType, e.EndPointAddress, e.EndPointPort, e.RowVersion FROM dbo.VbecsEndPoint e WHERE e.VbecsEndPointId = $1 $$;

CREATE FUNCTION dbo.spUpdateVbecsEndPoint(vbecsendpointid int, endpointtype text, rowversion bytea, endpointaddress text DEFAULT NULL,
	endpointport int DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.VbecsEndPoint e SET EndPointType = $2, EndPointAddress = $4, EndPointPort = $5, LastUpdateFunctionId = $6, LastUpdateUser = $7,
		LastUpdateDate = $8
	WHERE e.VbecsEndPointId = $1 AND e.RowVersion = $3;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The end point % was changed by another user', $1;
	END IF;
	RETURN true;
END $$;

-- HL7 interfaces: the messages of one come from its InterfaceApplicationId (MSH-3) to its VbecsApplicationId (MSH-5).
-- An interface is active when the Hl7Service setting Interface_<InterfaceName>_IsActive is true; the facility id of the
-- system at the other end (MSH-6 of what VBECS sends) is the setting Interface_<InterfaceName>_FacilityID.
CREATE TABLE dbo.HL7Interface (
	InterfaceId int PRIMARY KEY,
	InterfaceName varchar(50) NOT NULL UNIQUE,
	EndPointId int REFERENCES dbo.VbecsEndPoint,
	InterfaceApplicationId varchar(50) NOT NULL,
	VbecsApplicationId varchar(50) NOT NULL,
	LogEventsIndicator boolean NOT NULL DEFAULT false,
	FieldSeparator char(1) NOT NULL DEFAULT '|',
	EncodingCharacters varchar(4) NOT NULL DEFAULT '^~\&',
	ProcessingId char(1) NOT NULL DEFAULT 'P',
	VersionId varchar(10) NOT NULL DEFAULT '2.4',
	VbecsFacilityId varchar(20),
	ApplicationAckType varchar(2) NOT NULL DEFAULT 'AL',
	PurgeSuccessfulMessage smallint NOT NULL DEFAULT 7,
	PurgeUnSuccessfulMessage smallint NOT NULL DEFAULT 30);

CREATE FUNCTION dbo.spHL7GetInterface(interfaceid int DEFAULT NULL)
RETURNS TABLE ("InterfaceId" int, "InterfaceName" varchar, "EndPointId" int, "InterfaceApplicationId" varchar, "VbecsApplicationId" varchar,
	"InterfaceActiveIndicator" boolean, "LogEventsIndicator" boolean, "EndPointAddress" varchar, "EndPointPort" int, "FieldSeparator" text,
	"EncodingCharacters" varchar, "ProcessingId" text, "VersionId" varchar, "VbecsFacilityId" varchar, "InterfaceFacilityId" varchar,
	"ApplicationAckType" varchar, "PurgeSuccessfulMessage" smallint, "PurgeUnSuccessfulMessage" smallint)
LANGUAGE sql AS $$
	SELECT i.InterfaceId, i.InterfaceName, i.EndPointId, i.InterfaceApplicationId, i.VbecsApplicationId,
		COALESCE((SELECT c.ParameterValue::boolean FROM dbo.VbecsGlobalConfig c
			WHERE c.ApplicationName = 'Hl7Service' AND c.ParameterName = 'Interface_' || i.InterfaceName || '_IsActive'), false),
		i.LogEventsIndicator, e.EndPointAddress, e.EndPointPort, i.FieldSeparator::text, i.EncodingCharacters, i.ProcessingId::text, i.VersionId,
		i.VbecsFacilityId, (SELECT c.ParameterValue FROM dbo.VbecsGlobalConfig c
			WHERE c.ApplicationName = 'Hl7Service' AND c.ParameterName = 'Interface_' || i.InterfaceName || '_FacilityID'),
		i.ApplicationAckType, i.PurgeSuccessfulMessage, i.PurgeUnSuccessfulMessage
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
RETURNS TABLE ("InterfaceId" int, "MessageStream" text, "TransmitCount" int, "MessageControlId" text) LANGUAGE sql AS $$
	SELECT l.InterfaceId, l.MessageStream, l.TransmitCount, l.MessageControlId FROM dbo.HL7MessageLog l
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

-- Administration (the domain services): time zones, national facilities and the divisions' local suppliers with
-- their addresses, the VistA divisions mapped to VBECS divisions, users, roles, users' division roles and record locks
CREATE TABLE dbo.TimeZone (
	TimeZoneId char(1) PRIMARY KEY,
	TimeZoneName varchar(50) NOT NULL,
	StandardTimeText varchar(10));

CREATE FUNCTION dbo.spGetTimeZoneList()
RETURNS TABLE ("TimeZoneId" text, "TimeZoneName" varchar, "StandardTimeText" varchar) LANGUAGE sql AS $$
	SELECT t.TimeZoneId::text, t.TimeZoneName, t.StandardTimeText FROM dbo.TimeZone t ORDER BY t.TimeZoneId $$;

CREATE FUNCTION dbo.spInsertTimeZone(timezoneid text, timezonename text, standardtimetext text DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.TimeZone VALUES ($1, $2, $3);
	SELECT true $$;

CREATE TABLE dbo.Address (
	AddressGuid uuid PRIMARY KEY,
	AddressLine1 varchar(100), AddressLine2 varchar(100), AddressLine3 varchar(100),
	AddressCity varchar(50), StateCode varchar(2), AddressZipCode varchar(10),
	LastUpdateUser varchar(50), LastUpdateFunctionId int, LastUpdateDate timestamp);

CREATE FUNCTION dbo.spInsertAddress(addressguid uuid, addressline1 text DEFAULT NULL, addressline2 text DEFAULT NULL,
	addressline3 text DEFAULT NULL, addresscity text DEFAULT NULL, addresszipcode text DEFAULT NULL, statecode text DEFAULT NULL,
	lastupdateuser text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.Address VALUES ($1, $2, $3, $4, $5, $7, $6, $8, $9, $10);
	SELECT true $$;

-- The national list of FDA-registered facilities
CREATE TABLE dbo.Facility (
	FacilityGuid uuid PRIMARY KEY,
	FacilityName varchar(100) NOT NULL,
	FdaRegistrationNumber varchar(20) NOT NULL UNIQUE,
	IccbbaRegistrationNumber varchar(20),
	FacilityPrefix varchar(5),
	PhoneNumber varchar(20),
	FaxNumber varchar(20),
	LabelUnitIdTrimIndicator boolean,
	TestingIndicator boolean,
	CollectionIndicator boolean,
	AddressGuid uuid REFERENCES dbo.Address,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());

CREATE FUNCTION dbo.spGetFacilityNationalLookupList()
RETURNS TABLE ("FacilityGuid" uuid, "FacilityName" varchar, "FdaRegistrationNumber" varchar) LANGUAGE sql AS $$
	SELECT f.FacilityGuid, f.FacilityName, f.FdaRegistrationNumber FROM dbo.Facility f ORDER BY f.FacilityName $$;

CREATE FUNCTION dbo.spGetFacilityDefinitionByGuid(facilityguid uuid)
RETURNS TABLE ("FacilityGuid" uuid, "FacilityName" varchar, "FdaRegistrationNumber" varchar) LANGUAGE sql AS $$
	SELECT f.FacilityGuid, f.FacilityName, f.FdaRegistrationNumber FROM dbo.Facility f WHERE f.FacilityGuid = $1 $$;

CREATE FUNCTION dbo.spInsertFacility(facilityguid uuid, fdaregistrationnumber text, facilityname text)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.Facility (FacilityGuid, FdaRegistrationNumber, FacilityName) VALUES ($1, $2, $3);
	SELECT true $$;

-- A division's copy of a national facility
CREATE TABLE dbo.LocalSupplier (
	LocalSupplierGuid uuid PRIMARY KEY,
	AddressGuid uuid REFERENCES dbo.Address,
	FacilityGuid uuid REFERENCES dbo.Facility,
	DivisionCode varchar(5),
	FacilityName varchar(100),
	FacilityPrefix varchar(5),
	PhoneNumber varchar(20),
	FaxNumber varchar(20),
	FdaRegistrationNumber varchar(20),
	IccbbaRegistrationNumber varchar(20),
	LabelUnitIdTrimIndicator boolean,
	TestingIndicator boolean,
	CollectionIndicator boolean,
	RecordStatusCode char(1) NOT NULL,
	LastUpdateUser varchar(50), LastUpdateFunctionId int, LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());

CREATE FUNCTION dbo.spInsertLocalSupplier(localsupplierguid uuid, addressguid uuid, facilityguid uuid, divisioncode text,
	facilityname text DEFAULT NULL, facilityprefix text DEFAULT NULL, phonenumber text DEFAULT NULL, faxnumber text DEFAULT NULL,
	fdaregistrationnumber text DEFAULT NULL, iccbbaregistrationnumber text DEFAULT NULL, labelunitidtrimindicator boolean DEFAULT NULL,
	testingindicator boolean DEFAULT NULL, collectionindicator boolean DEFAULT NULL, recordstatuscode text DEFAULT 'A',
	lastupdateuser text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.LocalSupplier (LocalSupplierGuid, AddressGuid, FacilityGuid, DivisionCode, FacilityName, FacilityPrefix, PhoneNumber,
		FaxNumber, FdaRegistrationNumber, IccbbaRegistrationNumber, LabelUnitIdTrimIndicator, TestingIndicator, CollectionIndicator,
		RecordStatusCode, LastUpdateUser, LastUpdateFunctionId, LastUpdateDate)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17);
	SELECT true $$;

-- The division's local supplier with the FDA registration number; when the division has none, the national facility,
-- as an inactive supplier (RecordStatusCode I) whose LocalSupplierGuid is the facility's guid, for the caller to copy
CREATE FUNCTION dbo.spGetLocalSupplierByFdaRegistrationNumber(fdaregistrationnumber text, activeonly boolean DEFAULT false,
	divisioncode text DEFAULT NULL)
RETURNS TABLE ("RecordStatusCode" text, "FacilityGuid" uuid, "LocalSupplierGuid" uuid, "FacilityName" varchar, "FdaRegistrationNumber" varchar,
	"IccbbaRegistrationNumber" varchar, "LabelUnitIdTrimIndicator" boolean, "FacilityPrefix" varchar, "PhoneNumber" varchar, "FaxNumber" varchar,
	"TestingIndicator" boolean, "CollectionIndicator" boolean, "AddressGuid" uuid, "AddressLine1" varchar, "AddressLine2" varchar,
	"AddressLine3" varchar, "AddressCity" varchar, "StateCode" varchar, "AddressZipCode" varchar, "RowVersion" bytea)
LANGUAGE sql AS $$
	SELECT s.RecordStatusCode, s.FacilityGuid, s.LocalSupplierGuid, s.FacilityName, s.FdaRegistrationNumber, s.IccbbaRegistrationNumber,
		s.LabelUnitIdTrimIndicator, s.FacilityPrefix, s.PhoneNumber, s.FaxNumber, s.TestingIndicator, s.CollectionIndicator, s.AddressGuid,
		a.AddressLine1, a.AddressLine2, a.AddressLine3, a.AddressCity, a.StateCode, a.AddressZipCode, s.RowVersion
	FROM (
		SELECT l.RecordStatusCode::text, l.FacilityGuid, l.LocalSupplierGuid, l.FacilityName, l.FdaRegistrationNumber, l.IccbbaRegistrationNumber,
			l.LabelUnitIdTrimIndicator, l.FacilityPrefix, l.PhoneNumber, l.FaxNumber, l.TestingIndicator, l.CollectionIndicator, l.AddressGuid,
			l.RowVersion, 0 AS Preference
		FROM dbo.LocalSupplier l
		WHERE l.FdaRegistrationNumber = $1 AND l.DivisionCode = $3 AND (NOT $2 OR l.RecordStatusCode = 'A')
		UNION ALL
		SELECT 'I', f.FacilityGuid, f.FacilityGuid, f.FacilityName, f.FdaRegistrationNumber, f.IccbbaRegistrationNumber,
			f.LabelUnitIdTrimIndicator, f.FacilityPrefix, f.PhoneNumber, f.FaxNumber, f.TestingIndicator, f.CollectionIndicator, f.AddressGuid,
			f.RowVersion, 1
		FROM dbo.Facility f WHERE f.FdaRegistrationNumber = $1) s
	LEFT JOIN dbo.Address a ON a.AddressGuid = s.AddressGuid
	ORDER BY s.Preference LIMIT 1 $$;

CREATE FUNCTION dbo.spGetVbecsDivisions(activeonly boolean DEFAULT false)
RETURNS TABLE ("DivisionGuid" uuid, "DivisionName" varchar, "DivisionCode" varchar, "RecordStatusCode" text, "LockInactivityTimeoutMin" int,
	"FacilityGuid" uuid, "LabelPrinterEndPointId" int, "PrinterName" varchar, "AccessionAreaId" int, "DaylightSavingsTypeId" smallint,
	"TimeZoneId" text, "ServiceTypeIndicator" boolean, "LabelPrinterUseIndicator" boolean, "RowVersion" bytea, "LocalSupplierGuid" uuid)
LANGUAGE sql AS $$
	SELECT d.DivisionGuid, d.DivisionName, d.DivisionCode, d.RecordStatusCode::text, d.LockInactivityTimeoutMin, d.FacilityGuid,
		d.LabelPrinterEndPointId, d.PrinterName, d.AccessionAreaId, d.DaylightSavingsTypeId, d.TimeZoneId::text, d.ServiceTypeIndicator,
		d.LabelPrinterUseIndicator, d.RowVersion, d.LocalSupplierGuid
	FROM dbo.VamcDivision d WHERE NOT $1 OR d.RecordStatusCode = 'A' ORDER BY d.DivisionCode $$;

CREATE FUNCTION dbo.spGetVbecsDivisionByGUID(divisionguid uuid)
RETURNS TABLE ("DivisionGuid" uuid, "DivisionName" varchar, "DivisionCode" varchar, "RecordStatusCode" text, "LockInactivityTimeoutMin" int,
	"FacilityGuid" uuid, "LabelPrinterEndPointId" int, "PrinterName" varchar, "AccessionAreaId" int, "DaylightSavingsTypeId" smallint,
	"TimeZoneId" text, "ServiceTypeIndicator" boolean, "LabelPrinterUseIndicator" boolean, "RowVersion" bytea, "LocalSupplierGuid" uuid)
LANGUAGE sql AS $$
	SELECT * FROM dbo.spGetVbecsDivisions(false) d WHERE d."DivisionGuid" = $1 $$;

-- A new division gets its label printer's end point (of the type given, None until one is set)
CREATE FUNCTION dbo.spInsertVamcDivisionBase(divisioncode text, divisionname text, divisionguid uuid, facilityguid uuid DEFAULT NULL,
	localsupplierguid uuid DEFAULT NULL, accessionareaid int DEFAULT NULL, servicetypeindicator boolean DEFAULT false,
	labelprinteruseindicator boolean DEFAULT false, printername text DEFAULT NULL, timezoneid text DEFAULT NULL,
	daylightsavingstypeid smallint DEFAULT NULL, lockinactivitytimeoutmin int DEFAULT NULL, recordstatuscode text DEFAULT 'A',
	labelprinterendpointtype text DEFAULT 'None', invoicetemplatetext text DEFAULT NULL, lastupdateuser text DEFAULT NULL,
	lastupdatefunctionid int DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
DECLARE
	endpointid int;
BEGIN
	INSERT INTO dbo.VbecsEndPoint (EndPointType, LastUpdateUser, LastUpdateFunctionId, LastUpdateDate)
	VALUES (labelprinterendpointtype, lastupdateuser, lastupdatefunctionid, lastupdatedate) RETURNING VbecsEndPointId INTO endpointid;
	INSERT INTO dbo.VamcDivision (DivisionCode, DivisionName, DivisionGuid, FacilityGuid, LocalSupplierGuid, AccessionAreaId,
		ServiceTypeIndicator, LabelPrinterUseIndicator, LabelPrinterEndPointId, PrinterName, TimeZoneId, DaylightSavingsTypeId,
		LockInactivityTimeoutMin, RecordStatusCode, InvoiceTemplateText, LastUpdateUser, LastUpdateFunctionId, LastUpdateDate)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, endpointid, $9, $10, $11, $12, $13, $15, $16, $17, $18);
	RETURN true;
END $$;

-- A division without a label printer end point (a row written before there was one) gets one
CREATE FUNCTION dbo.spUpdateVamcDivisionBase(divisioncode text, divisionname text, divisionguid uuid, rowversion bytea,
	facilityguid uuid DEFAULT NULL, localsupplierguid uuid DEFAULT NULL, accessionareaid int DEFAULT NULL,
	servicetypeindicator boolean DEFAULT false, labelprinteruseindicator boolean DEFAULT false, printername text DEFAULT NULL,
	timezoneid text DEFAULT NULL, daylightsavingstypeid smallint DEFAULT NULL, lockinactivitytimeoutmin int DEFAULT NULL,
	recordstatuscode text DEFAULT 'A', labelprinterendpointid int DEFAULT NULL, lastupdateuser text DEFAULT NULL,
	lastupdatefunctionid int DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
DECLARE
	endpointid int := NULLIF(labelprinterendpointid, 0);
BEGIN
	IF endpointid IS NULL THEN
		INSERT INTO dbo.VbecsEndPoint (EndPointType) VALUES ('None') RETURNING VbecsEndPointId INTO endpointid;
	END IF;
	UPDATE dbo.VamcDivision d SET DivisionCode = $1, DivisionName = $2, FacilityGuid = $5, LocalSupplierGuid = $6, AccessionAreaId = $7,
		ServiceTypeIndicator = $8, LabelPrinterUseIndicator = $9, PrinterName = $10, TimeZoneId = $11, DaylightSavingsTypeId = $12,
		LockInactivityTimeoutMin = $13, RecordStatusCode = $14, LabelPrinterEndPointId = endpointid, LastUpdateUser = $16,
		LastUpdateFunctionId = $17, LastUpdateDate = $18
	WHERE d.DivisionGuid = $3 AND d.RowVersion = $4;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The division % was changed by another user', $1;
	END IF;
	RETURN true;
END $$;

-- VistA divisions mapped to a VBECS division (its code, DivisionCode) for orders (InstitutionDivisionCode)
CREATE TABLE dbo.AssociatedInstitution (
	AssociatedInstitutionGuid uuid PRIMARY KEY,
	InstitutionDivisionCode varchar(5) NOT NULL,
	DivisionCode varchar(5) NOT NULL,
	RecordStatusCode char(1) NOT NULL,
	LastUpdateUser varchar(50), LastUpdateFunctionId int, LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
CREATE TRIGGER AssociatedInstitutionRowVersion BEFORE UPDATE ON dbo.AssociatedInstitution FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetVbecsAssociatedInstitution()
RETURNS TABLE ("AssociatedInstitutionGuid" uuid, "InstitutionDivisionCode" varchar, "DivisionCode" varchar, "RecordStatusCode" text,
	"RowVersion" bytea) LANGUAGE sql AS $$
	SELECT a.AssociatedInstitutionGuid, a.InstitutionDivisionCode, a.DivisionCode, a.RecordStatusCode::text, a.RowVersion
	FROM dbo.AssociatedInstitution a ORDER BY a.InstitutionDivisionCode $$;

CREATE FUNCTION dbo.spGetAssociatedInstitutionsByGUID(divisionguid uuid)
RETURNS TABLE ("AssociatedInstitutionGuid" uuid, "InstitutionDivisionCode" varchar, "DivisionCode" varchar, "RecordStatusCode" text,
	"RowVersion" bytea) LANGUAGE sql AS $$
	SELECT * FROM dbo.spGetVbecsAssociatedInstitution() a WHERE a."AssociatedInstitutionGuid" = $1 $$;

CREATE FUNCTION dbo.spGetAssociatedInstitutionByDivision(divisioncode text)
RETURNS TABLE ("AssociatedInstitutionGuid" uuid, "InstitutionDivisionCode" varchar, "DivisionCode" varchar, "RecordStatusCode" text,
	"RowVersion" bytea) LANGUAGE sql AS $$
	SELECT * FROM dbo.spGetVbecsAssociatedInstitution() a WHERE a."DivisionCode" = $1 AND a."RecordStatusCode" = 'A' $$;

CREATE FUNCTION dbo.spInsertAssociatedInstitution(associatedinstitutionguid uuid, institutiondivisioncode text, divisioncode text,
	recordstatuscode text, lastupdateuser text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.AssociatedInstitution (AssociatedInstitutionGuid, InstitutionDivisionCode, DivisionCode, RecordStatusCode,
		LastUpdateUser, LastUpdateFunctionId, LastUpdateDate)
	VALUES ($1, $2, $3, $4, $5, $6, $7);
	SELECT true $$;

CREATE FUNCTION dbo.spUpdateAssociatedInstitution(associatedinstitutionguid uuid, institutiondivisioncode text, divisioncode text,
	recordstatuscode text, rowversion bytea, lastupdateuser text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL,
	lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.AssociatedInstitution a SET InstitutionDivisionCode = $2, DivisionCode = $3, RecordStatusCode = $4, LastUpdateUser = $6,
		LastUpdateFunctionId = $7, LastUpdateDate = $8
	WHERE a.AssociatedInstitutionGuid = $1 AND a.RowVersion = $5;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The mapped division % was changed by another user', $2;
	END IF;
	RETURN true;
END $$;

-- VBECS users: VbecsUserId is the Windows login; the auto-instrument parser matches the techs' ids against it
CREATE TABLE dbo.VbecsUser (
	VbecsUserId varchar(30) CONSTRAINT PK_VbecsUser PRIMARY KEY,
	UserName varchar(50),
	UserEmail varchar(100),
	RecordStatusCode char(1) NOT NULL DEFAULT 'A',
	VbecsUserGuid uuid NOT NULL DEFAULT gen_random_uuid() UNIQUE,
	UserDUZ varchar(20) NOT NULL,
	UserInitials varchar(5),
	VistaUserName varchar(50),
	LastUpdateUser varchar(50), LastUpdateFunctionId int, LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion());
-- A VistA user's DUZ, name and initials belong to one active user; an undefined or remapped user's record keeps them
CREATE UNIQUE INDEX UCK_VbecsUser_UserDuz ON dbo.VbecsUser (UserDUZ) WHERE RecordStatusCode = 'A';
CREATE UNIQUE INDEX UCK_VbecsUser_UserInitials ON dbo.VbecsUser (UserInitials) WHERE RecordStatusCode = 'A';
CREATE UNIQUE INDEX UCK_VbecsUser_VistaUserName ON dbo.VbecsUser (VistaUserName) WHERE RecordStatusCode = 'A';
CREATE TRIGGER VbecsUserRowVersion BEFORE UPDATE ON dbo.VbecsUser FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetAllVbecsUsers()
RETURNS TABLE ("VbecsUserGuid" uuid, "VbecsUserId" varchar, "UserDUZ" varchar, "UserName" varchar, "UserInitials" varchar,
	"VistaUserName" varchar, "UserEmail" varchar, "RecordStatusCode" text, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT u.VbecsUserGuid, u.VbecsUserId, u.UserDUZ, u.UserName, u.UserInitials, u.VistaUserName, u.UserEmail, u.RecordStatusCode::text,
		u.RowVersion
	FROM dbo.VbecsUser u ORDER BY u.UserName $$;

CREATE FUNCTION dbo.spGetVbecsUser(vbecsuserid text)
RETURNS TABLE ("VbecsUserGuid" uuid, "VbecsUserId" varchar, "UserDUZ" varchar, "UserName" varchar, "UserInitials" varchar,
	"VistaUserName" varchar, "UserEmail" varchar, "RecordStatusCode" text, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT * FROM dbo.spGetAllVbecsUsers() u WHERE upper(u."VbecsUserId") = upper($1) $$;

CREATE FUNCTION dbo.spGetVbecsUserByGUID(userguid uuid)
RETURNS TABLE ("VbecsUserGuid" uuid, "VbecsUserId" varchar, "UserDUZ" varchar, "UserName" varchar, "UserInitials" varchar,
	"VistaUserName" varchar, "UserEmail" varchar, "RecordStatusCode" text, "RowVersion" bytea) LANGUAGE sql AS $$
	SELECT * FROM dbo.spGetAllVbecsUsers() u WHERE u."VbecsUserGuid" = $1 $$;

-- A user's row is found by its guid; its login may change (the roles follow it)
CREATE FUNCTION dbo.spInsertVbecsUser(vistausername text, recordstatuscode text, userduz text, userinitials text, username text, vbecsuserid text,
	vbecsuserguid uuid, useremail text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL,
	lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.VbecsUser (VistaUserName, RecordStatusCode, UserDUZ, UserInitials, UserName, VbecsUserId, VbecsUserGuid, UserEmail,
		LastUpdateFunctionId, LastUpdateUser, LastUpdateDate)
	VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11);
	SELECT true $$;

CREATE FUNCTION dbo.spUpdateVbecsUser(vistausername text, recordstatuscode text, userduz text, userinitials text, username text, vbecsuserid text,
	vbecsuserguid uuid, rowversion bytea, useremail text DEFAULT NULL, lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL,
	lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.VbecsUser u SET VistaUserName = $1, RecordStatusCode = $2, UserDUZ = $3, UserInitials = $4, UserName = $5, VbecsUserId = $6,
		UserEmail = $9, LastUpdateFunctionId = $10, LastUpdateUser = $11, LastUpdateDate = $12
	WHERE u.VbecsUserGuid = $7 AND u.RowVersion = $8;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The user % was changed by another user', $6;
	END IF;
	RETURN true;
END $$;

-- The roles; UserRoleId is UserRoleTypeEnum's value
CREATE TABLE dbo.UserRole (
	UserRoleId int PRIMARY KEY,
	UserRoleName varchar(50) NOT NULL,
	SortColumn int);

CREATE FUNCTION dbo.spGetUserRoleList()
RETURNS TABLE ("UserRoleId" int, "UserRoleName" varchar, "SortColumn" int) LANGUAGE sql AS $$
	SELECT r.UserRoleId, r.UserRoleName, r.SortColumn FROM dbo.UserRole r ORDER BY r.SortColumn $$;

CREATE FUNCTION dbo.spInsertUserRole(userroleid int, userrolename text, sortcolumn int DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.UserRole VALUES ($1, $2, $3);
	SELECT true $$;

CREATE TABLE dbo.VbecsUserDivisionRole (
	VbecsUserId varchar(30) NOT NULL REFERENCES dbo.VbecsUser ON UPDATE CASCADE,
	DivisionCode varchar(5) NOT NULL,
	UserRoleId int NOT NULL REFERENCES dbo.UserRole,
	RecordStatusCode char(1) NOT NULL,
	LastUpdateUser varchar(50), LastUpdateFunctionId int, LastUpdateDate timestamp,
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion(),
	PRIMARY KEY (VbecsUserId, DivisionCode));
CREATE TRIGGER VbecsUserDivisionRoleRowVersion BEFORE UPDATE ON dbo.VbecsUserDivisionRole FOR EACH ROW EXECUTE FUNCTION dbo.SetRowVersion();

CREATE FUNCTION dbo.spGetVbecsUsersActiveForDivision(divisioncode text)
RETURNS TABLE ("VbecsUserGuid" uuid, "VbecsUserId" varchar, "UserDUZ" varchar, "UserName" varchar, "UserInitials" varchar,
	"VistaUserName" varchar, "UserEmail" varchar, "RecordStatusCode" text, "RowVersion" bytea, "UserRoleId" int) LANGUAGE sql AS $$
	SELECT u.*, r.UserRoleId FROM dbo.spGetAllVbecsUsers() u JOIN dbo.VbecsUserDivisionRole r ON r.VbecsUserId = u."VbecsUserId"
	WHERE r.DivisionCode = $1 AND r.RecordStatusCode = 'A' AND u."RecordStatusCode" = 'A' $$;

CREATE FUNCTION dbo.spGetVbecsUserDivisionsAndRoles(vbecsuserid text)
RETURNS TABLE ("UserDivisionRoleRecordStatusCode" text, "DivisionGuid" uuid, "DivisionCode" text, "DivisionName" text, "UserRoleId" int,
	"UserDivisionRoleRowVersion" bytea) LANGUAGE sql AS $$
	SELECT r.RecordStatusCode::text, d.DivisionGuid, d.DivisionCode::text, d.DivisionName::text, r.UserRoleId, r.RowVersion
	FROM dbo.VbecsUserDivisionRole r JOIN dbo.VamcDivision d ON d.DivisionCode = r.DivisionCode
	WHERE upper(r.VbecsUserId) = upper($1) $$;

CREATE FUNCTION dbo.spInsertVbecsUserDivisionRole(divisioncode text, userroleid int, vbecsuserid text, recordstatuscode text,
	lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE sql AS $$
	INSERT INTO dbo.VbecsUserDivisionRole (DivisionCode, UserRoleId, VbecsUserId, RecordStatusCode, LastUpdateFunctionId, LastUpdateUser,
		LastUpdateDate)
	VALUES ($1, $2, $3, $4, $5, $6, $7);
	SELECT true $$;

CREATE FUNCTION dbo.spUpdateVbecsUserDivisionRole(divisioncode text, userroleid int, vbecsuserid text, recordstatuscode text,
	rowversion bytea, lastupdatefunctionid int DEFAULT NULL, lastupdateuser text DEFAULT NULL, lastupdatedate timestamp DEFAULT NULL)
RETURNS boolean LANGUAGE plpgsql AS $$
BEGIN
	UPDATE dbo.VbecsUserDivisionRole r SET UserRoleId = $2, RecordStatusCode = $4, LastUpdateFunctionId = $6, LastUpdateUser = $7,
		LastUpdateDate = $8
	WHERE r.DivisionCode = $1 AND upper(r.VbecsUserId) = upper($3) AND r.RowVersion = $5;
	IF NOT FOUND THEN
		RAISE EXCEPTION 'The role of % in division % was changed by another user', $3, $1;
	END IF;
	RETURN true;
END $$;

-- Records locked by a session (a VBECS user editing them); a lock with no division holds in every division. A lock
-- lapses LockInactivityTimeoutMin minutes after it was taken.
CREATE TABLE dbo.VbecsLock (
	LockGuid uuid PRIMARY KEY DEFAULT gen_random_uuid(),
	LockedRecordGuid uuid NOT NULL,
	LockedFormId int,
	BaseLockedFormId int,
	LockFunctionId int,
	SessionGuid uuid,
	DivisionCode varchar(5),
	LockInactivityTimeoutMin int,
	MultiDivisionIndicator boolean,
	LastUpdateUser varchar(50),
	LastUpdateFunctionId int,
	LastUpdateDate timestamp NOT NULL DEFAULT localtimestamp);

-- Locks the record for the session, or returns the lock another session holds on it (LockConflictIndicator 1)
CREATE FUNCTION dbo.spInsertVbecsLock(lockedrecordguid uuid, lockedformid int, lockfunctionid int, lastupdateuser text, lastupdatefunctionid int,
	lockinactivitytimeoutmin int, sessionguid uuid, multidivisionindicator boolean, baselockedformid int, divisioncode text DEFAULT NULL)
RETURNS TABLE ("LockConflictIndicator" int, "LockedFormId" int, "SessionGuid" uuid, "LastUpdateUser" varchar, "LastUpdateDate" timestamp)
LANGUAGE plpgsql AS $$
BEGIN
	DELETE FROM dbo.VbecsLock l WHERE l.LastUpdateDate + make_interval(mins => COALESCE(l.LockInactivityTimeoutMin, 0)) < localtimestamp;
	RETURN QUERY SELECT 1, l.LockedFormId, l.SessionGuid, l.LastUpdateUser, l.LastUpdateDate FROM dbo.VbecsLock l
		WHERE l.LockedRecordGuid = $1 AND l.SessionGuid <> $7 LIMIT 1;
	IF NOT FOUND THEN
		INSERT INTO dbo.VbecsLock (LockedRecordGuid, LockedFormId, BaseLockedFormId, LockFunctionId, SessionGuid, DivisionCode,
			LockInactivityTimeoutMin, MultiDivisionIndicator, LastUpdateUser, LastUpdateFunctionId)
		VALUES ($1, $2, $9, $3, $7, $10, $6, $8, $4, $5);
		RETURN QUERY SELECT 0, $2, $7, $4::varchar, localtimestamp;
	END IF;
END $$;

CREATE FUNCTION dbo.spDeleteVbecsLock(lockedrecordguid uuid, lockedformid int, sessionguid uuid, lockfunctionid int, lastupdateuser text)
RETURNS int LANGUAGE sql AS $$
	DELETE FROM dbo.VbecsLock l WHERE l.LockedRecordGuid = $1 AND l.SessionGuid = $3;
	SELECT 0 $$;

-- Patients, as VistA knows them (VistaPatientId is VistA's DFN), with the ABO/Rh (A, B, AB, O; Pos, Neg) and the latest
-- antibody screen result VBECS found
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
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion(),
	BloodTypeCode varchar(2),
	RhFactorCode varchar(3),
	AntibodyScreenResultText varchar(50));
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
	PatientAdmittingDiagnosis varchar(100),
	PatientLocationIen varchar(20),
	TreatingSpecialtyCode varchar(10));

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
	RowVersion bytea NOT NULL DEFAULT dbo.NewRowVersion(),
	OrderingProviderMiddleInitial varchar(1),
	LastUpdateDate timestamp NOT NULL DEFAULT localtimestamp);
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
		OrderingProviderFirstName = $7, LastUpdateUser = $9, LastUpdateFunctionId = $10, LastUpdateDate = localtimestamp;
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
-- (crossmatches), the instruments' test types and the pending tests a user reviews
-- UnitStatusCode: A available, S assigned, C crossmatched, I issued; T transfused, D discarded, X transferred and M modified
-- are final. BloodTypeCode and RhFactorCode as the patient's.
CREATE TABLE dbo.BloodUnit (
	BloodUnitGuid uuid PRIMARY KEY,
	EyeReadableUnitId varchar(20) NOT NULL,
	DivisionCode varchar(5) NOT NULL,
	UnitStatusCode char(1) NOT NULL DEFAULT 'A',
	ComponentClassId int REFERENCES dbo.ComponentClass,
	UnitProductCode varchar(10),
	UnitExpirationDate timestamp,
	BloodTypeCode varchar(2),
	RhFactorCode varchar(3));

CREATE FUNCTION dbo.spIsBloodUnitNotInFinalStatus(divisioncode text)
RETURNS boolean LANGUAGE sql AS $$
	SELECT EXISTS (SELECT 1 FROM dbo.BloodUnit u WHERE u.DivisionCode = $1 AND u.UnitStatusCode NOT IN ('T', 'D', 'X', 'M')) $$;

CREATE TABLE dbo.OrderedUnit (
	OrderedUnitGuid uuid PRIMARY KEY,
	OrderedComponentGuid uuid NOT NULL REFERENCES dbo.OrderedComponent,
	BloodUnitGuid uuid NOT NULL REFERENCES dbo.BloodUnit,
	OrderedTestGuid uuid REFERENCES dbo.OrderedTest,
	CrossmatchResultText varchar(50),
	IssueToLocationName varchar(50));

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
	SELECT count(*)::int FROM dbo.VbecsLock l
	WHERE l.LockedRecordGuid::text = ANY (string_to_array($1, ',')) AND (l.DivisionCode = $2 OR l.DivisionCode IS NULL) $$;

-- What VBECS tells BCE COTS (BPS^O29): the units assigned, crossmatched or issued to patients, and the patient, unit, order and
-- transfusion requirements of one
CREATE TABLE dbo.PatientTransfusionRequirement (
	PatientTransfusionRequirementGuid uuid PRIMARY KEY,
	PatientGuid uuid NOT NULL REFERENCES dbo.Patient,
	TransfusionRequirementText varchar(50) NOT NULL);

CREATE FUNCTION dbo.spGetBloodUnitAndPatientGuids()
RETURNS TABLE ("BloodUnitGuid" uuid, "PatientGuid" uuid, "OrderedComponentGuid" uuid, "IssueToLocationName" varchar, "UnitStatusCode" text)
LANGUAGE sql AS $$
	SELECT u.BloodUnitGuid, o.PatientGuid, ou.OrderedComponentGuid, ou.IssueToLocationName, u.UnitStatusCode::text
	FROM dbo.OrderedUnit ou
	JOIN dbo.BloodUnit u ON u.BloodUnitGuid = ou.BloodUnitGuid
	JOIN dbo.OrderedComponent c ON c.OrderedComponentGuid = ou.OrderedComponentGuid
	JOIN dbo.PatientOrder o ON o.PatientOrderGuid = c.PatientOrderGuid $$;

CREATE FUNCTION dbo.spGetBloodUnitAndPatientData(patientguid uuid, bloodunitguid uuid, orderedcomponentguid uuid)
RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE
	patient refcursor;
	unit refcursor;
	ordered refcursor;
	requirements refcursor;
BEGIN
	OPEN patient FOR SELECT p.PatientSsn AS "PatientSsn", p.VistaPatientId AS "VistaPatientId", p.PatientIcn AS "PatientIcn",
		p.PatientLastName AS "PatientLastName", p.PatientFirstName AS "PatientFirstName", p.PatientMiddleName AS "PatientMiddleName",
		p.PatientNameSuffix AS "PatientNameSuffix", p.PatientDob AS "PatientDob", p.PatientSexCode AS "PatientSexCode",
		p.BloodTypeCode AS "PatientABO", p.RhFactorCode AS "PatientRh", p.AntibodyScreenResultText AS "TestResultText"
	FROM dbo.Patient p WHERE p.PatientGuid = $1;
	RETURN NEXT patient;
	OPEN unit FOR SELECT u.DivisionCode AS "DivisionCode", u.EyeReadableUnitId AS "EyeReadableUnitId", u.ComponentClassId AS "ComponentClassId",
		k.ComponentClassName AS "ComponentClassName", u.UnitProductCode AS "UnitProductCode", u.UnitExpirationDate AS "UnitExpirationDate",
		concat_ws(' ', u.BloodTypeCode, u.RhFactorCode) AS "UnitAboRh"
	FROM dbo.BloodUnit u LEFT JOIN dbo.ComponentClass k ON k.ComponentClassId = u.ComponentClassId WHERE u.BloodUnitGuid = $2;
	RETURN NEXT unit;
	OPEN ordered FOR SELECT t.TreatingSpecialtyCode AS "TreatingSpecialtyCode", c.RequiredUnitQuantity AS "RequiredUnitQuantity",
		c.CprsOrderNumber AS "CprsOrderNumber", o.OrderingProviderId AS "OrderingProviderId",
		o.OrderingProviderLastName AS "OrderingProviderLastName", o.OrderingProviderFirstName AS "OrderingProviderFirstName",
		o.OrderingProviderMiddleInitial AS "OrderingProviderMiddleInitial", ou.CrossmatchResultText AS "CrossmatchResultText"
	FROM dbo.OrderedComponent c
	JOIN dbo.PatientOrder o ON o.PatientOrderGuid = c.PatientOrderGuid
	LEFT JOIN dbo.PatientTreatment t ON t.PatientTreatmentGuid = o.PatientTreatmentGuid
	LEFT JOIN dbo.OrderedUnit ou ON ou.OrderedComponentGuid = c.OrderedComponentGuid AND ou.BloodUnitGuid = $2
	WHERE c.OrderedComponentGuid = $3;
	RETURN NEXT ordered;
	OPEN requirements FOR SELECT r.TransfusionRequirementText AS "PatientTransfusionRequirement"
	FROM dbo.PatientTransfusionRequirement r WHERE r.PatientGuid = $1;
	RETURN NEXT requirements;
END $$;

-- The location of the patient's latest order
CREATE FUNCTION dbo.spGetCurrentPatientLocation(patientguid uuid)
RETURNS TABLE ("PatientLocation" varchar, "PatientRoomBed" varchar, "PatientLocationIen" varchar, "InPatientIndicator" boolean,
	"DivisionCode" varchar, "DivisionName" varchar) LANGUAGE sql AS $$
	SELECT t.PatientLocation, t.PatientRoomBed, t.PatientLocationIen, t.InPatientIndicator, t.PatientTreatingFacility, d.DivisionName
	FROM dbo.PatientOrder o
	JOIN dbo.PatientTreatment t ON t.PatientTreatmentGuid = o.PatientTreatmentGuid
	LEFT JOIN dbo.VamcDivision d ON d.DivisionCode = t.PatientTreatingFacility
	WHERE o.PatientGuid = $1 ORDER BY o.LastUpdateDate DESC LIMIT 1 $$;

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
	('Hl7Service', 'Interface_Patient_Merge_IsActive', 'true'),
	('Hl7Service', 'Interface_CPRS_FacilityID', '589'),
	('Hl7Service', 'Interface_BCE_COTS_FacilityID', '589');
-- 1 CPRS and 2 BCE COTS receive what the HL7 Dispatcher sends; 3 is the HL7 Listener's (Hl7Service VBECS_EndPoint);
-- 4 and 5 are VistA's VistALink and RPC broker listeners (Vbecs Interface_Vista_EndPoint, Interface_Vista_BrokerEndPoint);
-- 6 is the VistALink Listener's (VistALinkService VBECS_EndPoint)
INSERT INTO dbo.VbecsEndPoint VALUES
	(1, 'IpAddress', '127.0.0.1', 5101),
	(2, 'IpAddress', '127.0.0.1', 5102),
	(3, 'IpAddress', '127.0.0.1', 5100),
	(4, 'IpAddress', '127.0.0.1', 8000),
	(5, 'IpAddress', '127.0.0.1', 9200),
	(6, 'IpAddress', '127.0.0.1', 5120);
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
INSERT INTO dbo.VbecsGlobalConfig (ApplicationName, ParameterName, ParameterValue) VALUES
	('Vbecs', 'VbecsEnvironmentType', 'T'),
	('Vbecs', 'Domain', 'VBECS'),
	('Vbecs', 'VbecsAdminDomainGroupName', 'VBECS Administrators'),
	('Vbecs', 'VbecsUsersDomainGroupName', 'VBECS Users'),
	('Vbecs', 'VbecsVersion', '2.3.0'),
	('Vbecs', 'SAML_URL', 'https://127.0.0.1:9443/sts/SAML2'),
	('Vbecs', 'TokenFilter', 'CN=VBECS Test CA'),
	('Vbecs', 'VbecsDatabaseRevision', '1'),
	('Vbecs', 'Interface_Vista_EndPoint', '4'),
	('Vbecs', 'Interface_Vista_BrokerEndPoint', '5'),
	('VistALinkService', 'VBECS_EndPoint', '6');
INSERT INTO dbo.TimeZone VALUES
	('E', 'Eastern', 'EST'),
	('C', 'Central', 'CST'),
	('M', 'Mountain', 'MST'),
	('P', 'Pacific', 'PST'),
	('A', 'Alaska', 'AKST'),
	('H', 'Hawaii-Aleutian', 'HST');
INSERT INTO dbo.UserRole VALUES
	(1, 'Technologist', 1),
	(2, 'Enhanced Technologist', 2),
	(3, 'Lead Technologist', 3),
	(4, 'Traditional Supervisor', 4),
	(5, 'Enhanced Supervisor', 5),
	(6, 'Administrator/Supervisor', 6);
INSERT INTO dbo.Address (AddressGuid, AddressLine1, AddressCity, StateCode, AddressZipCode) VALUES
	('7a5b0c1e-2f3d-4e5f-8a9b-0c1d2e3f4a01', '1 Blood Center Way', 'Springfield', 'IL', '62701'),
	('7a5b0c1e-2f3d-4e5f-8a9b-0c1d2e3f4a02', '200 Donor Road', 'Madison', 'WI', '53703');
INSERT INTO dbo.Facility (FacilityGuid, FacilityName, FdaRegistrationNumber, IccbbaRegistrationNumber, FacilityPrefix, PhoneNumber,
	LabelUnitIdTrimIndicator, TestingIndicator, CollectionIndicator, AddressGuid) VALUES
	('5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c01', 'Midwest Regional Blood Center', '1234567', 'W0001', 'MW', '217-555-0100', false, true, true,
		'7a5b0c1e-2f3d-4e5f-8a9b-0c1d2e3f4a01'),
	('5c2e4b8a-1d3f-4a6b-9c7d-8e0f1a2b3c02', 'Lakes Community Blood Bank', '7654321', 'W0002', 'LC', '608-555-0100', false, false, true,
		'7a5b0c1e-2f3d-4e5f-8a9b-0c1d2e3f4a02');
