#!/usr/bin/env bash
# Starts the example host with the stand-ins: the database, a settings file for the host stand-in
# (unless PCBA_HOST_SETTINGS names one), Xvfb for the add-in's WinForms message boxes.
#   bash example/run.sh <method> [docUid] [true|false ...]
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
if [ -z "${PCBA_HOST_SETTINGS:-}" ]; then
    dir=$(mktemp -d)
    mkdir -p "$dir/global/LICENSES" "$dir/par" "$dir/lst"
    printf '%s\n' "CONNECTION=Host=127.0.0.1;Port=${PCBA_PG_PORT:-55432};Username=postgres;Database=pdm" \
        "GLOBAL_PARAMETERS_PATH=$dir/global" "PAR_DIR=$dir/par" "LST_DIR=$dir/lst/" "RUNNING_APP=ExampleHost" > "$dir/host.ini"
    export PCBA_HOST_SETTINGS="$dir/host.ini"
fi
bash stubs/db/start.sh >/dev/null || exit 1
dotnet build example/PCBA.Example.csproj -nologo -v q >/dev/null && xvfb-run -a mono example/bin/Debug/net48/PCBA.Example.exe "$@"
status=$?
bash stubs/db/stop.sh >/dev/null
exit $status
