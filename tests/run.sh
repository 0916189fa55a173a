#!/usr/bin/env bash
# Builds the library, the program, the stand-ins and the tests, then runs every test under Mono on a
# headless X display. Ends with a line "N passed, N failed"; exits non-zero when a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build tests/DeviceInstaller.Tests -nologo -v q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xml=$(mktemp)
xvfb-run -a mono "$runner" tests/DeviceInstaller.Tests/bin/Debug/net48/DeviceInstaller.Tests.dll -parallel none -noshadow -xml "$xml"
rc=$?
passed=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
failed=$(grep -o '<assembly [^>]*' "$xml" | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
echo "${passed:-0} passed, ${failed:-0} failed"
[ -n "$passed" ] && [ "$passed" -gt 0 ] || rc=1
exit $rc
