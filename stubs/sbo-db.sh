#!/usr/bin/env bash
# Stand-in for the SBO company database: PostgreSQL, with the login and the database that the installer's
# connection string names (Server=localhost, CompanyDB=SBODemo_US, DbUserName=sa, DbPassword=<db-password>).
# Installs PostgreSQL if it is missing, starts it, (re)creates the database and loads the SBO tables
# (stubs/SBODemo_US.sql) and the product's schema. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    apt-get update && apt-get install -y postgresql
fi
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start

runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
SELECT 'CREATE ROLE sa' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'sa')\gexec
ALTER ROLE sa LOGIN PASSWORD '<db-password>';
DROP DATABASE IF EXISTS "SBODemo_US" WITH (FORCE);
CREATE DATABASE "SBODemo_US" OWNER sa;
SQL
PGPASSWORD='<db-password>' psql -q -v ON_ERROR_STOP=1 -h localhost -U sa -d SBODemo_US \
    -f stubs/SBODemo_US.sql -f src/Fensanix.Sbo.Logex.Data/Schema/Tordenia.sql
echo "SBODemo_US is ready on localhost"
