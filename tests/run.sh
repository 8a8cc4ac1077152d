#!/usr/bin/env bash
# Builds dol_speed, the stand-ins in stubs/ and the tests, then runs the tests on their own Xvfb
# screen, with the console runner started from the tests' folder so that Application.StartupPath
# is that folder (minato.data and the stand-ins lie there).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q
cd bin/Debug/net48
MONO_IOMAP=all timeout 600 xvfb-run -a -s "-screen 0 1600x1200x24" \
    mono xunit.console.exe dol_speed.Tests.dll -noappdomain -parallel none
