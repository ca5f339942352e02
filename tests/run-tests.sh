#!/usr/bin/env bash
# Builds everything (the native stand-ins too) and runs all tests under an Xvfb of their own, once it
# has said it takes connections (xvfb-run may start the tests before that). The test process gets
# scratch folders of its own for HOME, TMPDIR (the temp clean-up empties it), the machine registry
# and the system drive, so no test touches the user's files.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ePerformance.slnx
scratch=$(mktemp -d)
mkdir -p "$scratch/home/.local/share" "$scratch/tmp" "$scratch/registry" "$scratch/drive"
cat > "$scratch/test.runsettings" <<SETTINGS
<RunSettings><RunConfiguration><EnvironmentVariables>
  <HOME>$scratch/home</HOME>
  <XDG_DATA_HOME>$scratch/home/.local/share</XDG_DATA_HOME>
  <TMPDIR>$scratch/tmp</TMPDIR>
  <MONO_REGISTRY_PATH>$scratch/registry</MONO_REGISTRY_PATH>
  <SYSTEMDRIVE>$scratch/drive</SYSTEMDRIVE>
  <MONO_IOMAP>all</MONO_IOMAP>
</EnvironmentVariables></RunConfiguration></RunSettings>
SETTINGS
Xvfb -displayfd 3 -nolisten tcp -screen 0 1280x1024x24 3>"$scratch/display" 2>"$scratch/xvfb.log" &
trap "kill $! 2>/dev/null" EXIT
until [ -s "$scratch/display" ]; do
    kill -0 $! 2>/dev/null || { cat "$scratch/xvfb.log"; exit 1; }
    sleep 0.1
done
DISPLAY=:$(cat "$scratch/display") dotnet test --no-build --settings "$scratch/test.runsettings" ePerformance.slnx "$@"
