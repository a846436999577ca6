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
# OpenCV's native library (texture packing) loads GTK 3 and Mono's WinForms loads GTK 2, which can't share a
# process, so the texture packing tests run in a process of their own.
status=0
rm -f tests/bin/results.txt
for filter in -nonamespace -namespace; do
    timeout 1800 xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/VRage.Tests.dll \
        -noshadow $filter VRage.Tests.TexturePacking | tee -a tests/bin/results.txt
    [ "${PIPESTATUS[0]}" -eq 0 ] || status=1
done
awk '/Total: [0-9]+, Errors/ { gsub(",", ""); total += $3; errors += $5; failed += $7; skipped += $9; runs++ }
    END { if (runs < 2) { print "0 passed, 1 failed (a test run ended without its summary)"; exit 1 }
          print total - errors - failed - skipped " passed, " errors + failed " failed, " skipped " skipped" }' tests/bin/results.txt || status=1
exit $status
