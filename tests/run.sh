#!/bin/bash
# Runs the built launcher in fresh game folders with the stand-ins from stubs/ and checks each job.
cd "$(dirname "$0")/.."
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
dotnet build -nologo -v q -o "$tmp/bin" >/dev/null || { echo "build failed"; exit 1; }
export PATH="$PWD/stubs:$PATH"
passed=0 failed=0
check() { if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; fi; }

# lay CASE [STUB...]: a game folder $tmp/CASE/game ($g) with the launcher and the named stand-ins;
# $tmp/CASE ($r) holds its registry.
lay() {
  r=$tmp/$1 && shift && g=$r/game && mkdir -p "$g"
  cp "$tmp/bin/VietNamGameLauncher.exe" "$g" && for s; do cp "stubs/$s" "$g"; done
}
# launch GAMEDIR: runs the launcher of GAMEDIR in the background ($pid); waits for the game if any.
launch() {
  g=$1 && rm -f "$g/launch.log"
  HOME=$r/home MONO_REGISTRY_PATH=$r/machine mono "$g/VietNamGameLauncher.exe" & pid=$!
  [ -f "$g/VietNam.exe" ] || return 0
  wait $pid
  for _ in $(seq 50); do grep -q '^game' "$g/launch.log" 2>/dev/null && return; sleep 0.1; done
}
has() { tr -d '\n' < "$r/home/.mono/registry/CurrentUser/software/microsoft/$1/values.xml" | grep -qF "name=\"$2\"type=\"$3\">$4"; }
ran() { echo "game $g __COMPAT_LAYER=HIGHDPIAWARE"; }
zone="windows/currentversion/internet settings/zonemap/ranges/gbvn"
layers="windows nt/currentversion/appcompatflags/layers"

lay missing && launch "$g"
# The box is named before it is shown; focus fails until it is.
w=$(timeout 30 xdotool search --sync --onlyvisible --name VietNam | head -n 1)
check "game missing: error box opens" '[ -n "$w" ]'
for _ in $(seq 30); do [ -n "$w" ] && kill -0 $pid 2>/dev/null || break; xdotool windowfocus --sync "$w" key Return 2>/dev/null; sleep 1; done
kill $pid 2>/dev/null; wait $pid; rc=$?
check "game missing: launcher exits 0 after Return" '[ $rc = 0 ]'
check "game missing: nothing started or written" '[ ! -e "$g/launch.log" ] && [ -z "$(find "$r" -name values.xml)" ]'

lay first VietNam.exe 1_Fix_Loi_Lan_Dau.bat
# A slower setup shows whether the launcher waits for it.
sed -i '2i sleep 1' "$g/1_Fix_Loi_Lan_Dau.bat" && launch "$g"
check "first launch: setup, then the game in its folder with __COMPAT_LAYER" '[ "$(cat "$g/launch.log")" = "$(printf "setup auto\n"; ran)" ]'
check "first launch: zone range values" 'has "$zone" :Range string && has "$zone" http int "1<"'
check "first launch: DPI layer values" 'has "$layers" "$g/VietNam.exe" string "~ HIGHDPIAWARE<" && has "$layers" "$g/VietNam.KGs" string "~ HIGHDPIAWARE<"'
launch "$g"
check "second launch: setup skipped, game started" '[ "$(cat "$g/launch.log")" = "$(ran)" ]'
cp -r "$g" "$r/moved" && launch "$r/moved"
check "moved folder: setup runs again" '[ "$(cat "$g/launch.log")" = "$(printf "setup auto\n"; ran)" ]'

lay nosetup VietNam.exe && launch "$g"
check "no setup script: game still starts" '[ "$(cat "$g/launch.log")" = "$(ran)" ]'

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
