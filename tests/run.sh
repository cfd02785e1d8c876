#!/usr/bin/env bash
# Builds CheckDevice with its stand-ins, then checks its exit code against PCI trees made here.
set -u
cd "$(dirname "$0")/.."
dotnet build src -nologo -v q || exit 1
tree=$(mktemp -d); trap 'rm -rf "$tree"' EXIT
passed=0; failed=0

# check NAME EXPECTED [DWORD]: without DWORD the tree has no config file for 0000:00:00.0.
check() {
  local v=${3:-}
  rm -rf "$tree/0000:00:00.0"
  if [ -n "$v" ]; then
    mkdir "$tree/0000:00:00.0"
    { head -c 44 /dev/zero; printf "\\x${v:6:2}\\x${v:4:2}\\x${v:2:2}\\x${v:0:2}"; } > "$tree/0000:00:00.0/config"
  fi
  SPARKIO_PCI_ROOT=$tree dotnet src/bin/Debug/net10.0/CheckDevice.dll
  local got=$?
  if [ "$got" = "$2" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1: exit $got, expected $2"; fi
}

check "0x20868086 at 0x2c" 1 20868086
check "0x20878086 at 0x2c" 1 20878086
check "another dword" 0 12348086
check "failed read" 0

# A read that throws (SparkIO.dll missing) still unloads the driver; this ECIO.dll prints its calls.
mkdir "$tree/bin"; cp -r src/bin/Debug/net10.0/. "$tree/bin"; rm "$tree/bin/SparkIO.dll.so"
printf '#include <stdio.h>\nvoid LoadDriver(void){fputs("load ",stderr);}\nvoid UnloadDriver(void){fputs("unload",stderr);}\n' \
  | cc -shared -fPIC -x c -o "$tree/bin/ECIO.dll.so" -
calls=$(dotnet "$tree/bin/CheckDevice.dll" 2>&1)
if [ "$calls" = "load unload" ]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: read throws: calls '$calls'"; fi

echo "$passed passed, $failed failed"
[ "$failed" = 0 ]
