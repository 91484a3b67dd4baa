#!/usr/bin/env bash
# Builds every part and runs every test assembly under Mono with xunit's net48 console runner.
# Run from the repository root under a display: MONO_IOMAP=all xvfb-run -a bash tests/run.sh
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Garvaren.sln -c Release -nologo -v q -clp:ErrorsOnly
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
dlls=$(ls tests/*/bin/Release/*.Tests.dll)
set +e
mono "$runner" $dlls -parallel none -noappdomain | tee /tmp/xunit-run.log
rc=${PIPESTATUS[0]}
total=$(grep -oP 'Total: \K[0-9]+' /tmp/xunit-run.log | tail -1)
failed=$(grep -oP 'Failed: \K[0-9]+' /tmp/xunit-run.log | tail -1)
errors=$(grep -oP 'Errors: \K[0-9]+' /tmp/xunit-run.log | tail -1)
skipped=$(grep -oP 'Skipped: \K[0-9]+' /tmp/xunit-run.log | tail -1)
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
exit $rc
