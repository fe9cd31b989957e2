#!/usr/bin/env bash
# Starts the TorroRen CMS console the way its users do, on this machine:
#   scripts/start.sh [LOGIN PASSWORD]
# Builds the solution when needed. With LOGIN and PASSWORD it first creates that user (Desktop and SuperAdmin
# claims) through scripts/create-user.sh, unless the login exists already.
# Brings up the private MariaDB on 127.0.0.1:33062 (scripts/mariadb.sh; it stays up after the console closes,
# stop it with scripts/mariadb.sh stop 33062), the stand-in servers of stubs/ that exist (MediaBase :18081,
# play logs :18082, CRM :18083, geocoding :18084), Xvfb :99 when there is no DISPLAY, then runs
# mono TorroRen.CMS.exe from the build output under the ru_RU.UTF-8 locale (scripts/install.sh makes it). The
# console brings the schema up to date when it connects.
# The stand-in servers and Xvfb started here are stopped when the console exits.
set -euo pipefail
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
BIN="$ROOT/024_TorroRenCMS/bin/Debug/net48"
dotnet build "$ROOT/TorroRenCMS.sln" -nologo -v q >/dev/null
pids=()
cleanup() {
	for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
}
trap cleanup EXIT
"$ROOT/scripts/mariadb.sh" start 33062
if [ $# -ge 2 ]; then
	"$ROOT/scripts/create-user.sh" "$1" "$2" 33062 || echo "user $1 not created (it may exist already)" >&2
	shift 2
fi
for s in mediabase:18081 playlogs:18082 crm:18083 geocoding:18084; do
	name="${s%%:*}"
	port="${s##*:}"
	if [ -f "$ROOT/stubs/$name/server.py" ]; then
		python3 "$ROOT/stubs/$name/server.py" "$port" >"$ROOT/.run/$name-$port.log" 2>&1 & pids+=($!)
	fi
done
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :99 -screen 0 1280x1024x24 >/dev/null 2>&1 & pids+=($!)
	export DISPLAY=:99
	sleep 1
fi
cd "$BIN"
LANG=ru_RU.UTF-8 LC_ALL=ru_RU.UTF-8 mono TorroRen.CMS.exe "$@"
