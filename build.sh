#!/usr/bin/env bash
# Installs what this machine lacks, builds the solution and runs the tests under Mono.
set -uo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-complete mono-4.0-service libgdiplus libsqlite3-0 xvfb xauth gcc python3-aiosmtpd python3-pyftpdlib openssl; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null || exit 1
fi

# Blob storage for the services stand-in (./services.sh): npm's azurite.
if ! command -v azurite-blob >/dev/null 2>&1; then
    command -v npm >/dev/null 2>&1 || { apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq nodejs npm >/dev/null; } || exit 1
    npm install -g azurite@3.37.0 >/dev/null 2>&1 || exit 1
fi

dotnet build TalreRix.sln -c Release -nologo -v quiet || exit 1

packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
results=$(mktemp -d)
# The tests keep the product's data folders (AppData) in a folder of their own.
export XDG_DATA_HOME="$results/data" XDG_CONFIG_HOME="$results/config" MONO_REGISTRY_PATH="$results/registry" MONO_IOMAP=all
# The GUI's forms need a display: Xvfb's.
xvfb-run -a mono "$runner" tests/TalreRix.Tests/bin/Release/net48/TalreRix.Tests.dll -noshadow -xml "$results/results.xml"
python3 - "$results/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
tests = ET.parse(sys.argv[1]).getroot().iter("test")
results = [t.get("result") for t in tests]
passed, failed = results.count("Pass"), results.count("Fail")
print("%d passed, %d failed" % (passed, failed))
sys.exit(1 if failed or not passed else 0)
PY
