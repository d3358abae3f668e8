#!/usr/bin/env bash
# Builds every part and stand-in, then runs all tests with Mono under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Suite.slnx
cd tests/bin/Debug
# Mono with System.Drawing sent to the libgdiplus stand-in (stubs/native/gdiplus).
export MONO_CFG_DIR="$PWD/mono-cfg"
# Mono's registry (HKLM) of the whole run: 001's tests write the key that the program reads.
export MONO_REGISTRY_PATH="${TMPDIR:-/tmp}/suite-tests/registry"
rm -f results.xml
# Mono's file dialogs open in the folder that they remember from the last run (~/.mono/mwf_config):
# one that is gone since (an earlier checkout's) makes them refuse every name the tests give.
rm -f "$HOME/.mono/mwf_config"
# -noreset: Xvfb would otherwise reset when its last client leaves, and a program the tests start
# at that moment could not open the display.
setsid xvfb-run -a -s "-screen 0 1600x1200x24 -noreset" mono xunit.console.exe Tests.dll -noshadow -noappdomain -xml results.xml "$@" &
runner=$!
# The results are written once the last test has run. Mono's end of the process can still crash
# afterwards (README, "Build and test") and then hangs in its crash report: the results decide,
# and a runner that has not ended half a minute after writing them is stopped. A runner that
# crashed before writing them is stopped after half an hour, and the run fails.
deadline=$((SECONDS + 1800))
while kill -0 "$runner" 2>/dev/null && ! grep -q '</assemblies>' results.xml 2>/dev/null && [ "$SECONDS" -lt "$deadline" ]; do sleep 1; done
for _ in $(seq 30); do kill -0 "$runner" 2>/dev/null || break; sleep 1; done
kill -KILL -- "-$runner" 2>/dev/null || true
wait "$runner" || true
summary=$(grep -o '<assembly [^>]*>' results.xml)
grep -q ' failed="0"' <<< "$summary" && grep -q ' errors="0"' <<< "$summary"
