#!/usr/bin/env bash
# Builds every part and runs the xunit tests under Mono; the last line is "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Tools.sln -nologo -v q || exit 1
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
rm -f tests/bin/results.xml
if [ -z "${DISPLAY:-}" ]; then   # WinForms tests need a display: start a virtual one
  rm -f tests/bin/xvfb.display
  Xvfb -displayfd 3 -screen 0 1024x768x24 3>tests/bin/xvfb.display 2>/dev/null & xvfb=$!
  trap 'kill $xvfb' EXIT
  for i in $(seq 200); do [ -s tests/bin/xvfb.display ] && break; sleep 0.1; done
  export DISPLAY=:$(cat tests/bin/xvfb.display)
fi
mono "$runner" tests/bin/Tests.dll -noshadow -parallel none -xml tests/bin/results.xml
rc=$?
[ -f tests/bin/results.xml ] || { echo "0 passed, 1 failed"; exit 1; }
count() { grep '<assembly ' tests/bin/results.xml | grep -o " $1=\"[0-9]*\"" | tr -dc '0-9\n' | awk '{s+=$1} END {print s+0}'; }
passed=$(count passed)
failed=$(( $(count failed) + $(count errors) ))
echo "$passed passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
