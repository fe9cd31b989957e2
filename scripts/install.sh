#!/usr/bin/env bash
# Installs what the build, the tests and the console need (Debian packages, the ru_RU.UTF-8 locale the program is
# written for), then restores the NuGet packages.
set -euo pipefail
cd "$(dirname "$0")/.."
SUDO=; [ "$(id -u)" -ne 0 ] && SUDO=sudo
$SUDO apt-get update -qq
DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq \
	mono-complete gtk-sharp2 libgtk2.0-cil-dev libhyena-cil-dev \
	mariadb-server mariadb-client xvfb xauth x11-utils xdotool python3 locales >/dev/null
$SUDO sed -i 's/^# *\(ru_RU.UTF-8 UTF-8\)/\1/' /etc/locale.gen
$SUDO locale-gen >/dev/null
dotnet restore TorroRenCMS.sln
