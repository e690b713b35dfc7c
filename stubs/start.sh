#!/bin/sh
# Starts GaltaTix on Linux under Mono with its stand-ins: the device (device.py) on a
# pseudo-terminal, the modem-line shim (ptymodem.c) and the receive start (MonoReceive).
# Arguments go to the device, e.g. --encoding UTF-8. The device is ended when the program closes.
set -e
cd "$(dirname "$0")"
dotnet build MonoReceive -nologo -v q
mkdir -p build
gcc -shared -fPIC -o build/libptymodem.so ptymodem.c -ldl
python3 device.py "$@" &
device=$!
trap 'kill $device' EXIT
LD_PRELOAD="$PWD/build/libptymodem.so" mono MonoReceive/bin/Debug/net48/MonoReceive.exe
