#!/usr/bin/env bash
# Stand-in for the SQL Server reference database: starts the local PostgreSQL and makes the
# dbref role and database anew (password dbref, on 127.0.0.1) with the schema in schema.sql. Run as root.
set -euo pipefail
cluster="$(ls /etc/postgresql | tail -n 1) main"
pg_ctlcluster $cluster status >/dev/null || pg_ctlcluster $cluster start
su postgres -c 'psql -q -v ON_ERROR_STOP=1' <<'SQL'
DROP DATABASE IF EXISTS dbref;
DROP ROLE IF EXISTS dbref;
CREATE ROLE dbref LOGIN PASSWORD 'dbref';
CREATE DATABASE dbref OWNER dbref;
SQL
PGPASSWORD=dbref psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U dbref dbref -f "$(dirname "$0")/schema.sql"
