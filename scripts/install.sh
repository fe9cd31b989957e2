#!/usr/bin/env bash
# Installs what the build, the tests and the console need (Debian packages), then restores the NuGet packages.
set -euo pipefail
cd "$(dirname "$0")/.."
SUDO=; [ "$(id -u)" -ne 0 ] && SUDO=sudo
$SUDO apt-get update -qq
DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq \
	mono-complete gtk-sharp2 libgtk2.0-cil-dev libhyena-cil-dev libmono-addins-cil-dev \
	mariadb-server mariadb-client xvfb xauth x11-utils xdotool imagemagick python3 >/dev/null
dotnet restore TorroRenCMS.sln
