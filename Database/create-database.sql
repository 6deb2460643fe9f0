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

-- Seed data
INSERT INTO dbo.VbecsGlobalConfig (ApplicationName, ParameterName, ParameterValue) VALUES
	('ReportScheduler', 'TimeOut', '5');
