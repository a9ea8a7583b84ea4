#!/usr/bin/env bash
# The test command: builds, serves the sample sources, fills the cache, writes a Power.log
# fixture, runs the self-checks under Xvfb and prints the closing line from the results file.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build -nologo -v q
work=$(mktemp -d)
node stubs/sources-server.cjs stubs/sources > "$work/address" &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
for _ in $(seq 50); do [ -s "$work/address" ] && break; sleep 0.1; done
export TAVERNLENS_SOURCES=$(cat "$work/address") MONO_IOMAP=all
runtime/node.exe src/update-data.cjs
log="$work/Hearthstone_2026_12_01_18_00_00/Power.log"
mkdir -p "$(dirname "$log")"
node tests/make-powerlog.cjs "$log"
results="$work/test-results.json"; rm -f error.txt
if ! xvfb-run -a -s "-screen 0 1920x1080x24" mono bin/TavernLens.exe --test "$results" "$log" || [ ! -s "$results" ]; then
  cat error.txt 2>/dev/null || true
  echo "0 passed, 1 failed"
  exit 1
fi
# The typed commands that write files: each must leave its output.
xvfb-run -a -s "-screen 0 1920x1080x24" mono bin/TavernLens.exe --buff-replay "$log" "$work/peaks.json"
xvfb-run -a -s "-screen 0 1920x1080x24" mono bin/TavernLens.exe --hud-screenshots "$work/hud"
ls "$work/peaks.json" "$work/hud/TavernLens-left-menu.png" "$work/hud/TavernLens-combat-menu.png" >/dev/null
node -e 'const r=JSON.parse(require("fs").readFileSync(process.argv[1],"utf8")); console.log(JSON.stringify(r.match)); console.log(r.tests+" passed, 0 failed")' "$results"
