#!/usr/bin/env bash
# Builds the plug-in, its stand-ins, the example host and the tests, runs the tests under Mono
# and ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build example/CheckPoint.Example.csproj -nologo -v q || exit 1
dotnet build tests/CheckPoint.Tests/CheckPoint.Tests.csproj -nologo -v q || exit 1
runner=$(find "$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472" -name xunit.console.exe)
out=$(mktemp)
MONO_IOMAP=all mono "$runner" tests/CheckPoint.Tests/bin/Debug/net48/CheckPoint.Tests.dll -noshadow -parallel none | tee "$out"
line=$(grep -E 'Total: [0-9]+' "$out" | tail -n 1)
total=$(echo "$line" | sed -E 's/.*Total: ([0-9]+).*/\1/')
failed=$(echo "$line" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
errors=$(echo "$line" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
skipped=$(echo "$line" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
rm -f "$out"
[ -n "$total" ] || { echo "0 passed, 1 failed"; exit 1; }
echo "$((total - failed - errors - skipped)) passed, $((failed + errors)) failed"
[ "$((failed + errors))" -eq 0 ] && [ "$total" -gt 0 ]
