#!/bin/sh
# Builds GaltaTix, its stand-ins and its tests, then runs every test under Mono, one at a time,
# with the modem-line shim preloaded, under Xvfb where there is no display, and with its own
# settings folder. The last line is "N passed, N failed".
set -u
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a -s "-screen 0 1280x1024x24" sh "$0" "$@"
fi
cd "$(dirname "$0")/.."
dotnet build tests/GaltaTix.Tests -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
mkdir -p stubs/build
gcc -shared -fPIC -o stubs/build/libptymodem.so stubs/ptymodem.c -ldl || { echo "0 passed, 1 failed"; exit 1; }

work=$(mktemp -d)
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
# Now and then Mono cannot open the display at the first try; the run is then made once more.
for try in 1 2; do
  XDG_CONFIG_HOME="$work" LD_PRELOAD="$PWD/stubs/build/libptymodem.so" timeout 600 \
    mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/GaltaTix.Tests/bin/Debug/net48/GaltaTix.Tests.dll -parallel none -noshadow > "$work/out.log" 2>&1
  rc=$?
  grep -q "Could not open display" "$work/out.log" || break
done
cat "$work/out.log"
set -- $(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$work/out.log" | tail -n 1)
rm -rf "$work"
if [ $# -ne 4 ]; then echo "0 passed, 1 failed"; exit 1; fi
failed=$(($2 + $3))
echo "$(($1 - failed - $4)) passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
