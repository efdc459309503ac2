#!/usr/bin/env bash
# Starts Debian's PostgreSQL on 127.0.0.1 only and makes the role and database that
# `mono run/Records.exe --server` uses (user records, password records, database records).
set -euo pipefail
dpkg -s postgresql >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null; }
v=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$v" main status >/dev/null 2>&1 || pg_ctlcluster "$v" main start -- -o "-c listen_addresses=127.0.0.1"
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='records'\"" | grep -q 1 \
	|| su postgres -c "psql -qc \"CREATE ROLE records LOGIN PASSWORD 'records'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname='records'\"" | grep -q 1 \
	|| su postgres -c "psql -qc \"CREATE DATABASE records OWNER records\""
