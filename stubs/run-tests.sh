#!/usr/bin/env bash
# The README's test command: starts the stand-in database, builds, runs the tests under Mono and
# Xvfb, and stops the database again.
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash stubs/db/start.sh || exit 1
dotnet build PCBA.sln -nologo -v q && xvfb-run -a dotnet test tests/PCBA.Tests/PCBA.Tests.csproj --no-build -nologo
status=$?
bash stubs/db/stop.sh
exit $status
