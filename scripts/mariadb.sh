#!/bin/sh
# Private MariaDB for TorroRen CMS: scripts/mariadb.sh start|stop PORT
# Data dir, socket, pid and log live in /work/main/.run/mariadb-PORT (git-ignored).
# Server settings the SQL needs: lower_case_table_names=1, utf8 / utf8_general_ci,
# database CMSos and the account cmsserver@'%' (definer of the bundles_INS trigger).
set -e
ACTION="$1"
PORT="${2:-33061}"
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
DIR="$ROOT/.run/mariadb-$PORT"
SOCK="$DIR/mysqld.sock"
CNF="$DIR/my.cnf"

running() {
	mariadb-admin --no-defaults --socket="$SOCK" -uroot ping >/dev/null 2>&1
}

case "$ACTION" in
start)
	if running; then
		exit 0
	fi
	mkdir -p "$DIR"
	cat > "$CNF" <<CNF
[mysqld]
datadir=$DIR/data
socket=$SOCK
pid-file=$DIR/mysqld.pid
log-error=$DIR/error.log
port=$PORT
bind-address=127.0.0.1
lower_case_table_names=1
character-set-server=utf8
collation-server=utf8_general_ci
skip-name-resolve
CNF
	if [ ! -d "$DIR/data/mysql" ]; then
		mariadb-install-db --defaults-file="$CNF" --user=root --auth-root-authentication-method=socket \
			>"$DIR/install.log" 2>&1
	fi
	mariadbd --defaults-file="$CNF" --user=root >>"$DIR/mariadbd.out" 2>&1 &
	i=0
	until running; do
		i=$((i + 1))
		if [ $i -gt 60 ]; then
			echo "MariaDB on port $PORT did not start, see $DIR/error.log" >&2
			exit 1
		fi
		sleep 0.5
	done
	mariadb --no-defaults --socket="$SOCK" -uroot <<SQL
CREATE DATABASE IF NOT EXISTS CMSos CHARACTER SET utf8 COLLATE utf8_general_ci;
CREATE USER IF NOT EXISTS 'cmsserver'@'%' IDENTIFIED BY 'cmsserver';
GRANT ALL ON CMSos.* TO 'cmsserver'@'%';
FLUSH PRIVILEGES;
SQL
	;;
stop)
	if running; then
		mariadb-admin --no-defaults --socket="$SOCK" -uroot shutdown
	fi
	;;
*)
	echo "usage: $0 start|stop PORT" >&2
	exit 2
	;;
esac
