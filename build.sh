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
# Each part's tests run in a process of their own, as each program does: windows, timers and background work that
# one part's tests leave behind can't stall another's, and OpenCV's native library (texture packing) loads GTK 3,
# which can't share a process with Mono WinForms' GTK 2.
# The runner runs beside the tests and without an AppDomain of its own: Mono's unloading of the tests' domain can
# hang on the finalizers of windows.
cp "$packages/xunit.runner.console/2.9.3/tools/net48/"* tests/bin/Debug/
status=0
parts=0
rm -f tests/bin/results.txt
for folder in tests/*/; do
    part=$(basename "$folder")
    [ "$part" = bin ] || [ "$part" = obj ] && continue
    parts=$((parts + 1))
    # The summary decides: Mono's finalizers of GDI+ objects can still throw while the process ends after it.
    timeout 1800 xvfb-run -a mono tests/bin/Debug/xunit.console.exe tests/bin/Debug/VRage.Tests.dll \
        -noshadow -noappdomain -namespace "VRage.Tests.$part" | tee -a tests/bin/results.txt
done
awk -v parts="$parts" '/Total: [0-9]+, Errors/ { gsub(",", ""); total += $3; errors += $5; failed += $7; skipped += $9; runs++ }
    END { if (runs < parts) { print total - errors - failed - skipped " passed, " errors + failed + 1 " failed (a test run ended without its summary)"; exit 1 }
          print total - errors - failed - skipped " passed, " errors + failed " failed, " skipped " skipped"
          if (errors + failed > 0) exit 1 }' tests/bin/results.txt || status=1
exit $status
