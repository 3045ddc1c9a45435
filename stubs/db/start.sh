#!/bin/bash
# Starts a private PostgreSQL 15 cluster standing in for the host PDM database: data folder
# $PCBA_PG_DIR (default /tmp/pcba-pg), 127.0.0.1 only, port $PCBA_PG_PORT (default 55432), trust
# authentication, socket inside the data folder; database pdm made fresh from schema.sql.
# A cluster left from an earlier run is stopped and wiped first. Run as root or as postgres.
set -euo pipefail

PG_BIN=/usr/lib/postgresql/15/bin
PG_DIR="${PCBA_PG_DIR:-/tmp/pcba-pg}"
PG_PORT="${PCBA_PG_PORT:-55432}"
SCHEMA="$(cd "$(dirname "$0")" && pwd)/schema.sql"

as_postgres() {
    if [ "$(id -un)" = postgres ]; then "$@"; else runuser -u postgres -- "$@"; fi
}

if [ -f "$PG_DIR/PG_VERSION" ]; then
    as_postgres "$PG_BIN/pg_ctl" -D "$PG_DIR" -m fast stop >/dev/null 2>&1 || true
fi
rm -rf "$PG_DIR"
mkdir -p "$PG_DIR"
chown postgres:postgres "$PG_DIR" 2>/dev/null || true
chmod 700 "$PG_DIR"

as_postgres "$PG_BIN/initdb" -D "$PG_DIR" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
as_postgres "$PG_BIN/pg_ctl" -D "$PG_DIR" -l "$PG_DIR/server.log" -w \
    -o "-p $PG_PORT -k $PG_DIR -c listen_addresses=127.0.0.1" start >/dev/null

as_postgres "$PG_BIN/createdb" -h 127.0.0.1 -p "$PG_PORT" -U postgres pdm
as_postgres "$PG_BIN/psql" -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$PG_PORT" -U postgres -d pdm < "$SCHEMA"

echo "PostgreSQL on 127.0.0.1:$PG_PORT, database pdm (Host=127.0.0.1;Port=$PG_PORT;Username=postgres;Database=pdm)"
