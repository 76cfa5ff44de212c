#!/usr/bin/env bash
# Makes the PostgreSQL database that src/TrackIt.config names ready: installs Debian's postgresql
# when it is missing, starts its cluster, creates the role and database trackit, and loads
# src/Database/schema.sql (which drops and recreates every table, so the data starts afresh).
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v pg_lsclusters >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi

if [ -z "$(pg_lsclusters -h)" ]; then
  pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
fi
read -r version cluster port status _ < <(pg_lsclusters -h | head -1)
if [ "$status" != online ]; then
  pg_ctlcluster "$version" "$cluster" start
fi

as_postgres() { runuser -u postgres -- psql -p "$port" -v ON_ERROR_STOP=1 -qtA "$@"; }
if [ -z "$(as_postgres -c "select 1 from pg_roles where rolname = 'trackit'")" ]; then
  as_postgres -c "create role trackit login password 'trackit'"
fi
if [ -z "$(as_postgres -c "select 1 from pg_database where datname = 'trackit'")" ]; then
  as_postgres -c "create database trackit owner trackit"
fi

PGPASSWORD=trackit PGOPTIONS='-c client_min_messages=warning' psql -h localhost -p "$port" -U trackit -d trackit -v ON_ERROR_STOP=1 -q -f src/Database/schema.sql
