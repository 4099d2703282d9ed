#!/usr/bin/env bash
# Starts the company database stand-in (see company.sql) on this machine: installs PostgreSQL where
# it is missing, starts it where it isn't running, creates the admin login role and the company
# database, and loads company.sql. Run twice, it leaves the same database.
# The connection string that the library's host would hand over:
#   UID=qbadmin;PWD=qbadmin;DBN=qbcompany;Host=localhost:5432
set -eu
here=$(cd "$(dirname "$0")" && pwd)

if ! command -v pg_lsclusters >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -n 1)" main
fi
read -r version cluster _ status _ <<<"$(pg_lsclusters -h | head -n 1)"
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt "$@"; }
[ -n "$(as_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = 'qbadmin'")" ] ||
    as_postgres -c "CREATE ROLE qbadmin"
as_postgres -c "ALTER ROLE qbadmin LOGIN CREATEROLE PASSWORD 'qbadmin'"
[ -n "$(as_postgres -c "SELECT 1 FROM pg_database WHERE datname = 'qbcompany'")" ] ||
    as_postgres -c "CREATE DATABASE qbcompany OWNER qbadmin"
PGPASSWORD=qbadmin PGOPTIONS="-c client_min_messages=warning" psql -h localhost -U qbadmin -d qbcompany -v ON_ERROR_STOP=1 -q -f "$here/company.sql"
echo "company database qbcompany ready"
