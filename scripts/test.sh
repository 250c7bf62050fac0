#!/bin/bash
# Builds the whole back end and runs its tests under Mono, with the SQL Server stand-in started on a
# fresh database holding the schema (stopped again at the end).
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
export MONO_IOMAP=all
dotnet build Draverix.slnx -v quiet -nologo
db=$(mktemp -d)/draverix.db
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll --port 14330 --db "$db" \
	--schema 003_DraverixDataAccess/sql/Draverix.sql examples/sql/Exemplu.sql tests/Draverix.Tests/sql/Tests.sql > "$db.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 1 60); do grep -q listening "$db.log" && break; kill -0 $server || { cat "$db.log"; exit 1; }; sleep 1; done
dotnet test tests/Draverix.Tests --no-build -nologo
