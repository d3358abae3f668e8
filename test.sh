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
xvfb-run -a -s "-screen 0 1600x1200x24" mono xunit.console.exe Tests.dll -noshadow -noappdomain "$@"
