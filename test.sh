#!/usr/bin/env bash
# Builds the launcher and its tests and runs every test under Mono and Xvfb.
# Ends with the line "N passed, N failed"; exits non-zero on any failure.
set -uo pipefail
cd "$(dirname "$0")"
./build.sh || { echo "0 passed, 1 failed"; exit 1; }
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
log=$(mktemp)
export BROWSER=$PWD/stubs/browser.sh BROWSER_LOG=$PWD/stubs/bin/opened-urls.txt
(cd tests/DorbeVexLauncher.Tests/bin/Debug/net48 &&
  xvfb-run -a env LD_PRELOAD="$OLDPWD/stubs/bin/libshellopen.so" mono "$runner" DorbeVexLauncher.Tests.dll -noshadow) 2>&1 | tee "$log"
read -r total errors failed skipped < <(sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$log")
rm -f "$log"
if [ -z "${total:-}" ]; then echo "0 passed, 1 failed"; exit 1; fi
echo "$((total - failed - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" = 0 ]
