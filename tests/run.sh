#!/bin/bash
# Builds the native stand-ins (if any) and the test project, runs the xunit tests under Mono and Xvfb,
# and ends with the line "N passed, N failed". Exits non-zero on any failure.
set -o pipefail
cd "$(dirname "$0")/.."
if [ -f stubs/Makefile ]; then make -s -C stubs || { echo "make -C stubs failed"; exit 1; }; fi
dotnet build tests/Tests.csproj -nologo -v q || { echo "test build failed"; exit 1; }
OUT="$PWD/build/${LANE:+lane-$LANE/}Tests"
PKGS="${NUGET_PACKAGES:-$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')}"
RUNNER="${PKGS%/}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
XML="$OUT/TestResults.xml"
# The coredll stand-in answers Program Files with this folder outside the device (FileNameProvider.PluginFolderPath).
export DEVICE_PROGRAM_FILES="$OUT/ProgramFiles"
rm -rf "$DEVICE_PROGRAM_FILES"; mkdir -p "$DEVICE_PROGRAM_FILES"
# Each run keeps its own Mono registry, so runs side by side do not see each other's values.
export MONO_REGISTRY_PATH="$OUT/registry"
export COREDLL_RUN="$OUT/run"
rm -rf "$MONO_REGISTRY_PATH"
rm -f "$XML"
cd "$OUT" && MONO_IOMAP=all xvfb-run -a -s "-screen 0 1024x768x24" \
	mono "$RUNNER" JalviBex.Tests.dll -parallel none -noshadow -xml "$XML"
RC=$?
attr() { sed -n "s/.*<assembly [^>]* $1=\"\([0-9]*\)\".*/\1/p" "$XML" | head -1; }
if [ ! -s "$XML" ]; then echo "the test runner wrote no results (exit $RC)"; exit 1; fi
PASSED=$(attr passed); FAILED=$(attr failed); ERRORS=$(attr errors)
PASSED=${PASSED:-0}; FAILED=$(( ${FAILED:-0} + ${ERRORS:-0} ))
echo "$PASSED passed, $FAILED failed"
[ "$RC" -eq 0 ] && [ "$FAILED" -eq 0 ]
