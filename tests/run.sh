#!/usr/bin/env bash
# Runs the NUnit tests on a scratch copy of the site (fresh database, own server on 127.0.0.1),
# so a run changes no tracked file.
set -e
cd "$(dirname "$0")/.."
dll=${1:-build/ZENTEREN.Tests.dll}
shift || true
scratch=/tmp/zenteren-test-${ZENTEREN_PORT:-18080}; rm -rf "$scratch"; mkdir -p "$scratch"
cp -r web/. "$scratch/"
rm -f "$scratch"/db/*.mdb
cp "$dll" "$scratch/bin/"
port=${ZENTEREN_PORT:-18080}
trap 'bash site.sh stop "$scratch" $port' EXIT
bash site.sh start "$scratch" $port
export ZENTEREN_SITE="$scratch" ZENTEREN_URL="http://127.0.0.1:$port/" MONO_IOMAP=all
set +e
nunit-console -nologo -labels -xml="$scratch.xml" "$dll" "$@"
rc=$?
python3 - "$scratch.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
r = ET.parse(sys.argv[1]).getroot()
total, bad, skipped = int(r.get("total")), int(r.get("errors")) + int(r.get("failures")), int(r.get("not-run"))
print(f"{total - bad} passed, {bad} failed" + (f", {skipped} skipped" if skipped else ""))
PY
exit $rc
