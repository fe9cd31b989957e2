#!/bin/sh
# Creates a TorroRen CMS desktop user with the SuperAdmin role:
#   scripts/create-user.sh LOGIN PASSWORD [PORT]
# Writes one user_accounts row and its two userclaims rows (claims/system = Desktop,
# claims/role = SuperAdmin) into CMSos on 127.0.0.1:PORT (default 33062) as cmsserver.
# An empty or older database is first brought up to date by the program's own migration (DbMigration in the
# built CMSMySQLLayer.dll, run through Mono's csharp), as the console does when it connects.
set -e
if [ $# -lt 2 ]; then
	echo "usage: $0 LOGIN PASSWORD [PORT]" >&2
	exit 2
fi
PORT="${3:-33062}"
BIN="$(cd "$(dirname "$0")/.." && pwd)/024_TorroRenCMS/bin/Debug/net48"
(cd "$BIN" && MONO_PATH="$BIN" csharp -r:CMSMySQLLayer.dll -r:DbLayer.Interface.dll -r:DbLayer.DTO.dll \
	-e "using (var db = new CMSMySQLLayer.Database(\"127.0.0.1\", \"CMSos\", \"cmsserver\", \"cmsserver\", \"$PORT\")) new CMSMySQLLayer.DbMigration(db).Migrate();")

# Values go into SQL string literals: backslashes and single quotes are escaped.
quote() {
	printf '%s' "$1" | sed -e 's/\\/\\\\/g' -e "s/'/\\\\'/g"
}
LOGIN="$(quote "$1")"
PASSWORD="$(quote "$2")"

MYSQL_PWD=cmsserver mariadb --no-defaults -h 127.0.0.1 -P "$PORT" -u cmsserver CMSos <<SQL
SET @login = '$LOGIN', @password = '$PASSWORD', @id = UUID();
START TRANSACTION;
INSERT INTO user_accounts (Id, Login, Password, DisplayName) VALUES (@id, @login, @password, @login);
INSERT INTO userclaims (Id, UserId, Type, Value) VALUES
  (UUID(), @id, 'http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system', 'Desktop'),
  (UUID(), @id, 'http://schemas.microsoft.com/ws/2008/06/identity/claims/role', 'SuperAdmin');
COMMIT;
SQL
echo "User '$1' created"
