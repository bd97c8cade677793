#!/usr/bin/env bash
# Builds the loader and runs it as a user would, checking what it prints.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -v q -nologo || exit 1
pass=0 fail=0
load() { dotnet run --no-build --project src -- "$@" 2>&1; }
check() {
  if grep -qF -- "$2" <<< "$3"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1: $3"; fi
}
check "three arguments" "Four arguments expected" "$(load a b c)"
check "missing folder" "does not exists or inaccessable" "$(load localhost db col no-such-folder)"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
