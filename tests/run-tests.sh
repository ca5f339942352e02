#!/usr/bin/env bash
# Builds everything (the native stand-ins too) and runs all tests under Xvfb. The test process gets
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
xvfb-run -a dotnet test --no-build --settings "$scratch/test.runsettings" ePerformance.slnx "$@"
