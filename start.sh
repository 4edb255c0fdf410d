#!/usr/bin/env bash
# Builds, starts the programmer stand-in on a pseudo-terminal linked at /dev/ttyUSB0 (TIPROG_PORT
# names another; TIPROG_DEVICE_OPTIONS passes options such as "--firmware 0.9.0"), then TiProgApp
# under Mono with its arguments (-test, a project file); pick the port in Settings > COM Port.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ptyserial/libptyserial.so stubs/ptyserial/ptyserial.c -ldl
gcc -shared -fPIC -o stubs/ftd2xx/libFTD2XX.so stubs/ftd2xx/ftd2xx.c
dotnet build TiProg.slnx -nologo -v q
mono stubs/TiProgDevice/bin/Debug/net48/TiProgDevice.exe "${TIPROG_PORT:-/dev/ttyUSB0}" ${TIPROG_DEVICE_OPTIONS:-} &
trap 'kill $!' EXIT
export MONO_IOMAP=all LD_PRELOAD="$PWD/stubs/ptyserial/libptyserial.so" LD_LIBRARY_PATH="$PWD/stubs/ftd2xx"
if [ -n "${DISPLAY:-}" ]; then x=(); else x=(xvfb-run -a); fi
"${x[@]}" mono TiProgApp/bin/Debug/net48/TiProgApp.exe "$@"
