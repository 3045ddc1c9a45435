#!/bin/bash
# Stops the private PostgreSQL cluster that start.sh started ($PCBA_PG_DIR, default /tmp/pcba-pg).
set -euo pipefail

PG_BIN=/usr/lib/postgresql/15/bin
PG_DIR="${PCBA_PG_DIR:-/tmp/pcba-pg}"

if [ -f "$PG_DIR/postmaster.pid" ]; then
    if [ "$(id -un)" = postgres ]; then
        "$PG_BIN/pg_ctl" -D "$PG_DIR" -m fast -w stop
    else
        runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PG_DIR" -m fast -w stop
    fi
fi
