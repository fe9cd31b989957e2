#!/bin/sh
# Creates a TorroRen CMS desktop user with the SuperAdmin role:
#   scripts/create-user.sh LOGIN PASSWORD [PORT]
# Writes the account and its two claims (claims/system = Desktop, claims/role = SuperAdmin) into CMSos on
# 127.0.0.1:PORT (default 33062) as cmsserver, through the program's own call (DbUserAccounts.InsertUserAccount in the
# built CMSMySQLLayer.dll, run through Mono's csharp); login and password reach it as parameters, unchanged.
# An empty or older database is first brought up to date by the program's own migration (DbMigration), as the
# console does when it connects. A login that exists already is not created again.
set -e
if [ $# -lt 2 ]; then
	echo "usage: $0 LOGIN PASSWORD [PORT]" >&2
	exit 2
fi
PORT="${3:-33062}"
BIN="$(cd "$(dirname "$0")/.." && pwd)/024_TorroRenCMS/bin/Debug/net48"
cd "$BIN"
CMS_LOGIN="$1" CMS_PASSWORD="$2" MONO_PATH="$BIN" csharp -r:CMSMySQLLayer.dll -r:DbLayer.Interface.dll -r:DbLayer.DTO.dll -e "
var login = Environment.GetEnvironmentVariable(\"CMS_LOGIN\");
var id = Guid.NewGuid();
bool exists = false;
try {
	using (var db = new CMSMySQLLayer.Database(\"127.0.0.1\", \"CMSos\", \"cmsserver\", \"cmsserver\", \"$PORT\")) {
		new CMSMySQLLayer.DbMigration(db).Migrate();
		var accounts = new CMSMySQLLayer.DbUserAccounts(db);
		exists = accounts.GetUserAccount(login) != null;
		if (!exists)
			accounts.InsertUserAccount(new DbLayer.DTO.UserAccount {
				Id = id, Login = login, Name = login, Password = Environment.GetEnvironmentVariable(\"CMS_PASSWORD\"),
				UserClaims = new[] {
					new DbLayer.DTO.UserClaim { Id = Guid.NewGuid(), UserId = id, Type = \"http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system\", Value = \"Desktop\" },
					new DbLayer.DTO.UserClaim { Id = Guid.NewGuid(), UserId = id, Type = \"http://schemas.microsoft.com/ws/2008/06/identity/claims/role\", Value = \"SuperAdmin\" },
				}
			});
	}
} catch (Exception e) {
	Console.Error.WriteLine(e.Message);
	Environment.Exit(1);
}
if (exists) {
	Console.Error.WriteLine(\"User '\" + login + \"' exists already\");
	Environment.Exit(1);
}"
echo "User '$1' created"
