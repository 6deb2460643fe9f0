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

-- End points (address and port) of the interfaces
CREATE TABLE dbo.VbecsEndPoint (
	VbecsEndPointId int PRIMARY KEY,
	EndPointAddress varchar(255),
	EndPointPort int);

-- HL7 interfaces
CREATE TABLE dbo.HL7Interface (
	InterfaceId int PRIMARY KEY,
	InterfaceName varchar(50) NOT NULL UNIQUE,
	EndPointId int REFERENCES dbo.VbecsEndPoint,
	LogEventsIndicator boolean NOT NULL DEFAULT false);

CREATE FUNCTION dbo.spHL7GetInterface(interfaceid int DEFAULT NULL)
RETURNS TABLE ("InterfaceId" int, "InterfaceName" varchar, "EndPointId" int, "LogEventsIndicator" boolean, "EndPointAddress" varchar, "EndPointPort" int)
LANGUAGE sql AS $$
	SELECT i.InterfaceId, i.InterfaceName, i.EndPointId, i.LogEventsIndicator, e.EndPointAddress, e.EndPointPort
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
	('Hl7Service', 'VBECS_ReTransmitAttempts', '3');
INSERT INTO dbo.VbecsEndPoint VALUES
	(1, '127.0.0.1', 5101),
	(2, '127.0.0.1', 5102);
INSERT INTO dbo.HL7Interface VALUES
	(1, 'CPRS', 1, true),
	(2, 'BCE_COTS', 2, true),
	(3, 'Auto_Instrument', NULL, true),
	(4, 'Patient_Update', NULL, true),
	(5, 'Patient_Merge', NULL, true);
INSERT INTO dbo.VbecsOrderNumber VALUES (0, NULL, NULL);
