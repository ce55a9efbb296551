#!/usr/bin/env bash
# Builds the program and runs the tests against a throwaway PostgreSQL server on localhost, with
# the role and database that src/App.config names and the stubs/ schema loaded. Run it as root.
set -e
cd "$(dirname "$0")/.."
dotnet build src
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" src/App.config; }
as_postgres() { (cd / && runuser -u postgres -- "$@"); }
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
data=$(mktemp -d)
chown postgres "$data"
as_postgres "$bin/initdb" -D "$data" -U postgres --locale=C.UTF-8 --auth-local=trust --auth-host=scram-sha-256 >/dev/null
trap 'as_postgres "$bin/pg_ctl" -D "$data" -m fast stop; rm -rf "$data"' EXIT
as_postgres "$bin/pg_ctl" -D "$data" -o "-c listen_addresses=localhost -k $data" -l "$data/log" -w start
as_postgres psql -h "$data" -d postgres -v ON_ERROR_STOP=1 \
    -c "CREATE ROLE $(setting log) LOGIN PASSWORD '$(setting pw)'" -c "CREATE DATABASE $(setting ddb) OWNER $(setting log)"
as_postgres psql -h "$data" -U "$(setting log)" -d "$(setting ddb)" -v ON_ERROR_STOP=1 < stubs/stu0001.sql
dotnet test tests
