#!/usr/bin/env bash
# bash build.sh test   installs what is missing, builds, and runs the tests.
# bash build.sh start  builds and starts the program (under xvfb-run when there is no display).
set -euo pipefail
cd "$(dirname "$0")"

missing=""
for pkg in mono-devel xvfb xauth libgdiplus; do
    dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

# The stand-ins in stubs/: native libraries that Mono finds on LD_LIBRARY_PATH, and wpeutil on PATH.
for stub in WMIACPI kernel32; do
    gcc -shared -fPIC -O2 -o "stubs/lib$stub.so" "stubs/$stub.c"
done
export LD_LIBRARY_PATH="$PWD/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" PATH="$PWD/stubs:$PATH"

case "${1:-}" in
test)
    dotnet build tests -c Release
    packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
    xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
        tests/bin/Release/net48/CyvoNix.Tests.dll -parallel none
    ;;
start)
    dotnet build src -c Release
    if [ -n "${DISPLAY:-}" ]; then
        exec mono src/bin/Release/net48/CyvoNix.exe
    fi
    exec xvfb-run -a mono src/bin/Release/net48/CyvoNix.exe
    ;;
*)
    echo "usage: bash build.sh test|start" >&2
    exit 2
    ;;
esac
