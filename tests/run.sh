#!/usr/bin/env bash
# Builds every part and runs each test assembly in its own Mono process with xunit's net48 console runner.
# Run from the repository root under a display: MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" bash tests/run.sh
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build Garvaren.sln -c Release -nologo -v q -clp:ErrorsOnly
runner="$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)"
log="$(mktemp)"; trap 'rm -f "$log"' EXIT
passed=0; failed=0; rc=0
for dll in tests/*/bin/Release/*.Tests.dll; do
  set +e
  mono "$runner" "$dll" -parallel none -noappdomain | tee "$log"
  code=${PIPESTATUS[0]}
  set -e
  total=$(grep -oP 'Total: \K[0-9]+' "$log" | tail -1)
  bad=$(grep -oP 'Failed: \K[0-9]+' "$log" | tail -1)
  errors=$(grep -oP 'Errors: \K[0-9]+' "$log" | tail -1)
  skipped=$(grep -oP 'Skipped: \K[0-9]+' "$log" | tail -1)
  passed=$(( passed + ${total:-0} - ${bad:-0} - ${skipped:-0} ))
  failed=$(( failed + ${bad:-0} + ${errors:-0} ))
  if [ "$code" -ne 0 ] || [ -z "$total" ]; then rc=1; [ -n "$total" ] || failed=$(( failed + 1 )); fi
done
echo "$passed passed, $failed failed"
exit $rc
