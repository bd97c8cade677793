#!/usr/bin/env bash
# Builds the loader, runs it as a user would and checks what it prints.
cd "$(dirname "$0")/.." || exit 1
dotnet build src -v q || exit 1
pass=0 fail=0
load() { dotnet run --no-build --project src -- "$@" 2>&1; }
check() {
  if grep -qF -- "$2" <<< "$3"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1: $3"; fi
}
check "three arguments" "Four arguments expected" "$(load a b c)"
check "missing folder" "does not exists or inaccessable" "$(load localhost db col no-such-folder)"
dir=$(mktemp -d)
dotnet run stubs/MongoServer.cs 27018 > "$dir/server.log" 2>&1 &
server=$!
trap 'kill $server; wait; rm -rf "$dir"' EXIT
for i in {1..120}; do grep -q Listening "$dir/server.log" && break; sleep 1; done
echo '{"_id": "kept", "n": 1}' > "$dir/a.json"
echo '{"n": 2}' > "$dir/b.json"
echo '{"n": 3}' > "$dir/c.txt"
echo '{' > "$dir/d.json"
check "load" "2 insrted, 1 rejected" "$(load localhost:27018 db col "$dir")"
check "stored" 'db.col { "_id" : "kept"' "$(cat "$dir/server.log")"
check "load again" "1 insrted, 2 rejected" "$(load localhost:27018 db col "$dir")"
echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
