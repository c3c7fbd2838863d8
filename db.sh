#!/bin/bash
# Starts the local PostgreSQL 15 cluster on 127.0.0.1:5432 and lays a fresh database "efiscal"
# (role efiscal/efiscal) with the program's tables and the stand-in host schemas.
set -euo pipefail
cd "$(dirname "$0")"
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
pg_ctlcluster 15 main start 2>/dev/null || true
for i in $(seq 1 30); do pg_isready -h 127.0.0.1 -p 5432 -q && break; sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname = 'efiscal' AND pid <> pg_backend_pid();
DROP DATABASE IF EXISTS efiscal;
DO $$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'efiscal') THEN CREATE ROLE efiscal LOGIN PASSWORD 'efiscal'; END IF; END $$;
CREATE DATABASE efiscal OWNER efiscal;
SQL
for f in eFiscal.Shared/schema.sql stubs/*.sql; do
  [ -f "$f" ] && PGPASSWORD=efiscal psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U efiscal -d efiscal -f "$f"
done
exit 0
