#!/bin/sh
# Stand-in for the game's first-run setup script: logs its run and writes the machine key
# SYSTEM\ControlSet001\Win\vi (Location = its folder, Version = 1) that the launcher checks.
echo "setup $1" >> launch.log
key=${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/system/controlset001/win/vi
mkdir -p "$key"
printf '<values>\n<value name="Location"\ntype="string">%s/</value>\n<value name="Version"\ntype="int">1</value>\n</values>\n' \
  "$(cd "$(dirname "$0")" && pwd)" > "$key/values.xml"
