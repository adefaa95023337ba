#!/usr/bin/env bash
# Runs the NUnit tests on a scratch copy of the site (fresh database, own server on 127.0.0.1),
# so a run changes no tracked file.
set -e
cd "$(dirname "$0")/.."
scratch=/tmp/zenteren-test-${ZENTEREN_PORT:-18080}; rm -rf "$scratch"; mkdir -p "$scratch"
cp -r web/. "$scratch/"
rm -f "$scratch"/db/*.mdb
cp build/ZENTEREN.Tests.dll "$scratch/bin/"
port=${ZENTEREN_PORT:-18080}
trap 'bash site.sh stop "$scratch" $port' EXIT
bash site.sh start "$scratch" $port
export ZENTEREN_SITE="$scratch" ZENTEREN_URL="http://127.0.0.1:$port/" MONO_IOMAP=all
set +e
nunit-console -nologo -labels -xml=build/TestResult.xml build/ZENTEREN.Tests.dll "$@"
rc=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
r = ET.parse("build/TestResult.xml").getroot()
total, bad, skipped = int(r.get("total")), int(r.get("errors")) + int(r.get("failures")), int(r.get("not-run"))
print(f"{total - bad} passed, {bad} failed" + (f", {skipped} skipped" if skipped else ""))
PY
exit $rc
