#!/usr/bin/env bash
# Builds the site and the tests, then runs every test against a fresh database: first the
# single-school edition, then the data-centre edition (tests marked Edition=DataCenter).
set -e -o pipefail
cd "$(dirname "$0")"
dotnet build Library.slnx -v q -nologo -clp:ErrorsOnly
dotnet build tests/Tests.csproj -v q -nologo -clp:ErrorsOnly
fresh() {
  bash start.sh stop
  pg_ctlcluster 15 main start 2>/dev/null || true
  su postgres -c "psql -qX -c 'drop database if exists ${LIBRARY_DB:-library}'"
  bash start.sh "$@"
}
status=0
out=$(mktemp)
fresh
dotnet test tests/Tests.csproj --no-build --filter "Edition!=DataCenter" 2>&1 | tee -a "$out" || status=1
fresh datacenter
dotnet test tests/Tests.csproj --no-build --filter "Edition=DataCenter" 2>&1 | tee -a "$out" || status=1
bash start.sh stop
passed=$(grep -oE 'Passed: +[0-9]+' "$out" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$out" | awk '{s+=$2} END {print s+0}')
rm -f "$out"
echo "Total: $passed passed, $failed failed"
exit $status
