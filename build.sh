#!/usr/bin/env bash
# Installs what is missing (run as root), builds everything and runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! dpkg -s libgtk-3-0 >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete xvfb libgtk-3-0 >/dev/null
fi
dotnet build VRageTools.sln -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/VRage.Tests.dll -noshadow | tee tests/bin/results.txt
status=${PIPESTATUS[0]}
awk '/Total: [0-9]+, Errors/ { gsub(",", ""); total = $3; errors = $5; failed = $7; skipped = $9;
    print total - errors - failed - skipped " passed, " errors + failed " failed, " skipped " skipped" }' tests/bin/results.txt
exit $status
