#!/usr/bin/env bash
# Builds everything (the native stand-ins with gcc, the solution with the .NET SDK) and runs the
# tests under Mono and Xvfb; ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
gcc -shared -fPIC -o stubs/ptyserial/libptyserial.so stubs/ptyserial/ptyserial.c -ldl || exit 1
gcc -shared -fPIC -o stubs/ftd2xx/libFTD2XX.so stubs/ftd2xx/ftd2xx.c || exit 1
dotnet build TiProg.slnx -nologo -v q || exit 1
rm -rf tests/bin/config tests/bin/results.xml
export XDG_CONFIG_HOME="$PWD/tests/bin/config" MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/ptyserial/libptyserial.so" LD_LIBRARY_PATH="$PWD/stubs/ftd2xx"
runner=tests/bin/Debug/net48/xunit.console.exe
xvfb-run -a mono "$runner" tests/bin/Debug/net48/TiProg.Tests.dll -noshadow -xml tests/bin/results.xml
rc=$?
grep -o '<assembly [^>]*>' tests/bin/results.xml | tr ' ' '\n' | tr -d '"' | awk -F= '
  $1 == "passed" { p = $2 } $1 == "failed" || $1 == "errors" { f += $2 }
  END { print p + 0 " passed, " f + 0 " failed" }' || rc=1
exit $rc
