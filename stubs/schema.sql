-- Stand-in for the SQL Server reference database: the tables of DBRef's LINQ to SQL mapping
-- (DBRef/DBRefData.cs) on PostgreSQL. Apply it to an empty database (see README.md).
CREATE TABLE "Application" ("Id" uuid PRIMARY KEY, "Name" varchar(255) NOT NULL,
	"CreatedBy" varchar(255), "CreatedDate" timestamp NOT NULL, "CreatedOnMachine" varchar(255),
	"UpdatedBy" varchar(255), "UpdatedDate" timestamp, "UpdatedOnMachine" varchar(255));
CREATE TABLE "Assembly" ("Id" uuid PRIMARY KEY, "Filename" varchar(255) NOT NULL, "Data" bytea NOT NULL,
	"Version" varchar(50) NOT NULL, "Name" varchar(255) NOT NULL,
	"CreatedBy" varchar(255), "CreatedDate" timestamp NOT NULL, "CreatedOnMachine" varchar(255),
	"UpdatedBy" varchar(255), "UpdatedDate" timestamp, "UpdatedOnMachine" varchar(255));
CREATE TABLE "Manifest" ("Id" uuid PRIMARY KEY, "ApplicationId" uuid NOT NULL, "AssemblyId" uuid NOT NULL,
	"Release" varchar(50) NOT NULL, "IsActive" boolean NOT NULL,
	"CreatedBy" varchar(255), "CreatedDate" timestamp NOT NULL, "CreatedOnMachine" varchar(255),
	"UpdatedBy" varchar(255), "UpdatedDate" timestamp, "UpdatedOnMachine" varchar(255));

-- LINQ to SQL tests a bool column as "= 1".
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean AS 'SELECT $1 = ($2 <> 0)' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
