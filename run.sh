#!/bin/bash
# bash run.sh test                       builds and runs the tests under Xvfb
# bash run.sh <moduleID> <doCh> [flags]  opens the panel against the stand-in module (stubs/Device)
set -e
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil xvfb xauth
fi
dotnet build tests/Tests.csproj -nologo -v q

if [ "$1" = test ]; then
    exec xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
        tests/bin/Debug/net48/Tests.dll -parallel none -noappdomain
fi

if [ $# -lt 2 ]; then
    echo "usage: bash run.sh test | bash run.sh <moduleID> <doCh> [remote8K] [autoConfig] [useProtocol]" >&2
    exit 1
fi

# The stand-in takes a free loopback port and prints it.
out=$(mktemp)
mono stubs/Device/bin/Debug/net48/Device.exe 0 01 "${WIRING:-0}" > "$out" &
device=$!
trap 'kill $device; rm -f "$out"' EXIT
until [ -s "$out" ]; do sleep 0.1; done
mono src/bin/Debug/net48/DOCtrl.exe "127.0.0.1:$(head -n 1 "$out")" 01 "$@"
