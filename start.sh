#!/usr/bin/env bash
# Builds dol_speed and the stand-ins in stubs/, starts the game stand-in on a route
# (stubs/route.txt unless one is given) and then the program under Mono. Without a DISPLAY it
# starts Xvfb first. What it started ends when the program exits.
set -euo pipefail
cd "$(dirname "$0")"
route=$(realpath "${1:-stubs/route.txt}")
out=$PWD/src/bin/Debug/net48
dotnet build src -nologo -v q
make -s -C stubs install DEST="$out"

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if [ -z "${DISPLAY:-}" ]; then
    n=99
    while [ -e /tmp/.X11-unix/X$n ]; do n=$((n + 1)); done
    Xvfb :$n -screen 0 1600x1200x24 -nolisten tcp &
    pids+=($!)
    while [ ! -e /tmp/.X11-unix/X$n ]; do sleep 0.1; done
    export DISPLAY=:$n
    echo "Xvfb started: DISPLAY=:$n"
fi
"$out/GVOnline.bin" "$route" &
pids+=($!)
cd "$out"
MONO_IOMAP=all mono dol_speed.exe
