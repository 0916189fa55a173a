#!/usr/bin/env bash
# Builds the library, the program, the stand-ins and the tests, then runs every test under Mono on a
# headless X display, one test class a process (the program's windows and threads of one class cannot
# reach into the next). Ends with a line "N passed, N failed"; exits non-zero when a test fails.
set -u
cd "$(dirname "$0")/.."
dotnet build tests/DeviceInstaller.Tests -nologo -v q -clp:ErrorsOnly || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp -d)
passed=0
failed=0
for class in $(grep -ho 'public class [A-Za-z]*Tests\b' tests/DeviceInstaller.Tests/*.cs | awk '{print $3}' | sort); do
  timeout 600 xvfb-run -a mono "$runner" tests/DeviceInstaller.Tests/bin/Debug/net48/DeviceInstaller.Tests.dll \
    -parallel none -noshadow -class "DeviceInstaller.Tests.$class" -xml "$out/$class.xml"
  p=$(grep -o '<assembly [^>]*' "$out/$class.xml" 2>/dev/null | grep -o ' passed="[0-9]*"' | grep -o '[0-9]*')
  f=$(grep -o '<assembly [^>]*' "$out/$class.xml" 2>/dev/null | grep -o ' failed="[0-9]*"' | grep -o '[0-9]*')
  [ -n "$p" ] || { echo "$class: no result (timed out or crashed)"; f=1; p=0; }
  passed=$((passed + p))
  failed=$((failed + f))
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$passed" -gt 0 ]
