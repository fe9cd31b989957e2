#!/usr/bin/env bash
# Builds everything and runs every test. Starts what the tests need first: a private MariaDB on 127.0.0.1:33061,
# Xvfb on :99 (when no DISPLAY is set) and the stand-in servers of stubs/; stops them again at the end.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build TorroRenCMS.sln -nologo -v q
pids=()
cleanup() {
	for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
	scripts/mariadb.sh stop 33061 || true
}
trap cleanup EXIT
scripts/mariadb.sh start 33061
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & pids+=($!)
	export DISPLAY=:99
fi
for s in mediabase:18081 playlogs:18082 crm:18083 geocoding:18084; do
	if [ -f "stubs/${s%%:*}/server.py" ]; then
		python3 "stubs/${s%%:*}/server.py" "${s##*:}" >/dev/null 2>&1 & pids+=($!)
		for i in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/${s##*:}") 2>/dev/null && break; sleep 0.2; done
	fi
done
# The tests run under the Russian culture the program is written for (scripts/install.sh makes the locale).
LANG=ru_RU.UTF-8 LC_ALL=ru_RU.UTF-8 dotnet test tests/TorroRen.Tests/TorroRen.Tests.csproj --no-build -nologo "$@"
