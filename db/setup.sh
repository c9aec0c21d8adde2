#!/usr/bin/env bash
# Starts PostgreSQL (installing it when missing), creates the logviaemail role and database
# when missing and loads logViaEmail.sql. Safe to run twice.
set -e
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update && apt-get install -y postgresql
fi
# The machine may still be starting or stopping a cluster: start them until localhost answers.
for vez in $(seq 60); do
    pg_isready -q -h localhost && break
    pg_lsclusters -h | while read -r versao cluster resto; do
        pg_ctlcluster "$versao" "$cluster" start >/dev/null || true
    done
    sleep 1
done
sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'logviaemail'")" = 1 ] || sql "CREATE ROLE logviaemail LOGIN PASSWORD 'logviaemail'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'logviaemail'")" = 1 ] || sql "CREATE DATABASE logviaemail OWNER logviaemail"
PGPASSWORD=logviaemail PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q -h localhost -U logviaemail -d logviaemail -f logViaEmail.sql
