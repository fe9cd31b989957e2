/*
 * Reads and writes user accounts in the user_accounts table and their claims in userclaims, using
 * commands created from dbconn and the Database object db. Each public read first loads an account
 * row, or a client's list of rows, through a private GetUserAccountBy or GetUserAccountsBy helper.
 * It then fills UserClaims with a second query, so the caller gets an account with its claims, or
 * null. Reads run their command while holding db.lockdb. Inserts and updates instead wrap the
 * account write and every claim upsert in one db.Transaction call. Claims are only inserted or
 * updated, so writing an account never removes claims that the passed object no longer lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
    /// <summary>
    /// Implements IDbUserAccounts on top of DbBase. Every statement below gets its values through
    /// named parameters added with Database.AddParam.
    /// </summary>
    public class DbUserAccounts : DbBase , IDbUserAccounts
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Password is compared with BINARY, so it must match byte for byte, including letter case.
        /// The Id comparison has no BINARY.
        /// </summary>
        private const string SqlSelectUserAccountByIdAndPassword = "SELECT Id, ClientId, Login, DisplayName, Password " +
                                                                   "FROM user_accounts " +
                                                                   "WHERE Id = @id AND BINARY Password = @password";
        /// <summary>
        /// Both login and password use BINARY comparison, so a login that differs only in case does
        /// not match.
        /// </summary>
        private const string SqlSelectUserAccountByLoginAndPassword = "SELECT Id, ClientId, Login, DisplayName, Password " +
                                                                   "FROM user_accounts " +
                                                                   "WHERE BINARY Login = @login AND BINARY Password = @password";
        /// <summary>
        /// Looks up a login without a password. Because of the BINARY match, 'Admin' and 'admin'
        /// are separate logins.
        /// </summary>
        private const string SqlSelectUserAccountByLogin = "SELECT Id, ClientId, Login, DisplayName, Password " +
                                                                   "FROM user_accounts " +
                                                                   "WHERE BINARY Login = @login";

        /// <summary>
        /// Leaves out the Password column; the list mapper reads only Id, ClientId, Login and
        /// DisplayName.
        /// </summary>
        private const string SqlSelectUserAccountsByClientId = "SELECT Id, ClientId, Login, DisplayName " +
                                               "FROM user_accounts " +
                                               "WHERE ClientId = @clientId";
        /// <summary>
        /// Matches on Id alone. Unlike the constants around it, this is an instance field, but it
        /// is only read.
        /// </summary>
        private string SqlSelectUserAccountById = "SELECT Id, ClientId, Login, DisplayName, Password " +
                                                     "FROM user_accounts " +
                                                     "WHERE Id = @id";
        /// <summary>
        /// The UserId column is not selected because the caller already passes it in and copies it
        /// onto each claim.
        /// </summary>
        private const string SqlSelectUserClaimsByUser = "SELECT Id, Type, Value " +
                                                        "FROM userclaims " +
                                                        "WHERE UserId = @userId";

        /// <summary>
        /// The parameter names match the ones bound in the private InsertUserAccount helper.
        /// </summary>
        private const string SqlInsertUserAccount = "INSERT INTO user_accounts (Id, Login, Password, ClientId, DisplayName) " +
                                                       "VALUES (@id, @login, @password, @clientId, @displayName)";

        /// <summary>
        /// Leaves Password as stored. Used when UpdateUserAccount is called with changePassword
        /// false.
        /// </summary>
        private const string SqlUpdateUserAccount = "UPDATE user_accounts " +
                                                    "SET DisplayName = @displayName, Login = @login " +
                                                    "WHERE Id=@id";

        private const string SqlUpdateUserAccountWithPassword = "UPDATE user_accounts " +
                                            "SET DisplayName = @displayName, Login = @login, Password = @password " +
                                            "WHERE Id=@id";
        /// <summary>
        /// Touches only user_accounts; no statement in this class deletes from userclaims.
        /// </summary>
        private const string SqlDeleteUserAccount = "DELETE FROM user_accounts WHERE Id=@id";

        /// <summary>
        /// If the insert hits an existing key, for example a reused claim Id, only Value is
        /// replaced. The row keeps its UserId and Type.
        /// </summary>
        private const string SqlInsertOrUpdateUserClaim = "INSERT INTO userclaims (Id, UserId, Type, Value) " +
                                                  "VALUES (@id, @userId, @type, @value) " +
                                                  "ON DUPLICATE KEY UPDATE Value=@value";

        /// <summary>
        /// Hands the Database to DbBase. The dbconn, TryExecuteReader and TryExecuteNonQuery
        /// members used below are inherited, not declared here.
        /// </summary>
        public DbUserAccounts(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Two-step load: the account row by Id, then its claims. When no row has that Id it
        /// returns null and skips the claims query.
        /// </summary>
        public UserAccount GetUserAccount(Guid id)
        {
            UserAccount userAccount = GetUserAccountBy(id);
            
            // Guards the claims query, so a missing account costs only one round trip.
            if (userAccount != null)
            {
                userAccount.UserClaims = GetUserClaimsBy(userAccount.Id);
            }
            return userAccount;
                
        }

        /// <summary>
        /// The account row is found only if the password also matches. A wrong password therefore
        /// gives null, just like an unknown Id.
        /// </summary>
        public UserAccount GetUserAccount(Guid id, string password)
        {
            UserAccount userAccount = GetUserAccountBy(id, password);

            if (userAccount != null)
            {
                userAccount.UserClaims = GetUserClaimsBy(userAccount.Id);
            }
            return userAccount;

        }

        /// <summary>
        /// Matches login and password case-sensitively. A mismatch on either returns null with no
        /// claims query.
        /// </summary>
        public UserAccount GetUserAccount(string login, string password)
        {
            UserAccount userAccount = GetUserAccountBy(login, password);

            if (userAccount != null)
            {
                userAccount.UserClaims = GetUserClaimsBy(userAccount.Id);
            }
            return userAccount;

        }

        /// <summary>
        /// Finds the account by login only. If several rows share the login, only the first row the
        /// reader returns is used.
        /// </summary>
        public UserAccount GetUserAccount(string login)
        {
            UserAccount userAccount = GetUserAccountBy( login);

            if (userAccount != null)
            {
                userAccount.UserClaims = GetUserClaimsBy(userAccount.Id);
            }
            return userAccount;

        }

        /// <summary>
        /// Each account found gets its own claims query, so a client with three accounts costs four
        /// queries in total. An unknown client gives an empty list, not null.
        /// </summary>
        public IEnumerable<UserAccount> GetUserAccounts(Guid clientId)
        {
            List<UserAccount> userAccounts = GetUserAccountsBy(clientId);
            foreach (UserAccount t in userAccounts)
            {
                // Each GetUserClaimsBy call takes db.lockdb again. The account list and its claims
                // are read under separate lock acquisitions.
                t.UserClaims = GetUserClaimsBy(t.Id);
            }
            return userAccounts;
        }

        /// <summary>
        /// Writes the account row and then each of its claims inside one db.Transaction labelled
        /// 'Insert user account'. Each claim is written with its own UserId, so that must equal the
        /// account Id for GetUserClaimsBy to find it later. UserClaims must not be null, since
        /// foreach over null throws.
        /// </summary>
        public void InsertUserAccount(UserAccount userAccount)
        {
            db.Transaction("Insert user account",
                            () =>
                            {
                                // Insert user account
                                InsertUserAccount(userAccount.Id, userAccount.Login,
                                                    userAccount.Password,
                                                    userAccount.ClientId, userAccount.Name);
                                // Insert/update user claims
                                foreach (UserClaim uc in userAccount.UserClaims)
                                {
                                    InsertOrUpdateUserClaim(uc.Id, uc.UserId, uc.Type, uc.Value);
                                    
                                }
                            });
        }

        /// <summary>
        /// changePassword chooses which UPDATE runs. With false, the stored password is kept even
        /// if userAccount.Password holds a value. Claims are then upserted inside the same
        /// transaction.
        /// </summary>
        public void UpdateUserAccount(UserAccount userAccount, bool changePassword)
        {
            db.Transaction(string.Format("Update user account {0}", userAccount.Id),
                            () =>
                            {
                                if (changePassword)
                                {
                                    UpdateUserAccount(userAccount.Id, userAccount.Name,
                                                      userAccount.Login, userAccount.Password);
                                }
                                else
                                {
                                    UpdateUserAccount(userAccount.Id, userAccount.Name,
                                                      userAccount.Login);
                                }
                                // Insert/update user claims
                                foreach (UserClaim uc in userAccount.UserClaims)
                                {
                                    // Uses userAccount.Id as the UserId, ignoring whatever each
                                    // claim's own UserId holds.
                                    InsertOrUpdateUserClaim(uc.Id, userAccount.Id, uc.Type, uc.Value);
                                    
                                }
                            });
        }

      

        /// <summary>
        /// id is bound in its string form. clientId is passed as a Guid value, so how it is written
        /// is left to Database.AddParam.
        /// </summary>
        private void InsertUserAccount(Guid id, string login, string password,
                                        Guid clientId, string displayName)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlInsertUserAccount;
                Database.AddParam(dbcmd, "@id", id.ToString());
                Database.AddParam(dbcmd, "@login", login);
                Database.AddParam(dbcmd, "@password", password);
                Database.AddParam(dbcmd, "@clientId", clientId);
                Database.AddParam(dbcmd, "@displayName", displayName);
               
                // Runs through the inherited TryExecuteNonQuery; this helper adds no error
                // handling of its own.
                TryExecuteNonQuery(dbcmd);
            }
        }

        private void InsertOrUpdateUserClaim(Guid id, Guid userId, string type, string value)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlInsertOrUpdateUserClaim;
                Database.AddParam(dbcmd, "@id", id.ToString());
                Database.AddParam(dbcmd, "@userId", userId.ToString());
                Database.AddParam(dbcmd, "@type", type);
                Database.AddParam(dbcmd, "@value", value);

                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Updates name, login and password together. Called only when changePassword is true.
        /// </summary>
        private void UpdateUserAccount(Guid id, string name, string login, string password)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlUpdateUserAccountWithPassword;
                Database.AddParam(dbcmd, "@id", id.ToString());
                Database.AddParam(dbcmd, "@displayName", name);
                Database.AddParam(dbcmd, "@login", login);
                Database.AddParam(dbcmd, "@password", password);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Updates name and login only; the password column is not part of this statement.
        /// </summary>
        private void UpdateUserAccount(Guid id, string name, string login)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlUpdateUserAccount;
                Database.AddParam(dbcmd, "@id", id.ToString());
                Database.AddParam(dbcmd, "@displayName", name);
                Database.AddParam(dbcmd, "@login", login);
                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Deletes only the user_accounts row with that Id. It takes db.lockdb like the reads and
        /// does not use db.Transaction.
        /// </summary>
        public void DeleteUserAccount(Guid id)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlDeleteUserAccount;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Collects every account of one client while holding db.lockdb. Password is not in this
        /// query, so these accounts never carry it.
        /// </summary>
        private List<UserAccount> GetUserAccountsBy(Guid clientId)
        {
            var userAccounts = new List<UserAccount>();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserAccountsByClientId;
                    Database.AddParam(dbcmd, "@clientId", clientId.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // Reads every row. No match leaves the list empty.
                        while (row.Read())
                        {
                            var userAccount = new UserAccount
                                {
                                    Id = Database.GetGuid(row, true, "Id"),
                                    ClientId = Database.GetGuid(row, true, "ClientId"),
                                    Login = Database.GetString(row, true, "Login"),
                                    Name = Database.GetString(row, true, "DisplayName")
                                };
                            userAccounts.Add(userAccount);
                        }
                    }
                }
            }
            return userAccounts;
        }

        /// <summary>
        /// Maps the first matching row to a UserAccount, or returns null when the reader has no
        /// row. Returning from inside the using blocks still disposes the reader and command and
        /// releases the lock.
        /// </summary>
        private UserAccount GetUserAccountBy(Guid id)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserAccountById;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // Only the first row is read; any further rows are ignored.
                        if (row.Read())
                        {
                            return new UserAccount
                                {
                                    Id = Database.GetGuid(row, true, "Id"),
                                    ClientId = Database.GetGuid(row, true, "ClientId"),
                                    Login = Database.GetString(row, true, "Login"),
                                    Name = Database.GetString(row, true, "DisplayName")
                                };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same mapping as the Id-only lookup; the password acts only as an extra filter in the
        /// WHERE clause.
        /// </summary>
        private UserAccount GetUserAccountBy(Guid id, string password)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserAccountByIdAndPassword;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    Database.AddParam(dbcmd, "@password", password);
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            return new UserAccount
                                {
                                    Id = Database.GetGuid(row, true, "Id"),
                                    ClientId = Database.GetGuid(row, true, "ClientId"),
                                    Login = Database.GetString(row, true, "Login"),
                                    Name = Database.GetString(row, true, "DisplayName")
                                };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Login and password are both matched case-sensitively. The first matching row wins, and
        /// no match gives null.
        /// </summary>
        private UserAccount GetUserAccountBy(string login, string password)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserAccountByLoginAndPassword;
                    Database.AddParam(dbcmd, "@login", login);
                    Database.AddParam(dbcmd, "@password", password);
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            return new UserAccount
                                {
                                    Id = Database.GetGuid(row, true, "Id"),
                                    ClientId = Database.GetGuid(row, true, "ClientId"),
                                    Login = Database.GetString(row, true, "Login"),
                                    Name = Database.GetString(row, true, "DisplayName")
                                };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Login-only counterpart used by GetUserAccount(string). It has the same first-row and
        /// null rules as the other single-row lookups.
        /// </summary>
        private UserAccount GetUserAccountBy(string login)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserAccountByLogin;
                    Database.AddParam(dbcmd, "@login", login);
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            return new UserAccount
                                {
                                    Id = Database.GetGuid(row, true, "Id"),
                                    ClientId = Database.GetGuid(row, true, "ClientId"),
                                    Login = Database.GetString(row, true, "Login"),
                                    Name = Database.GetString(row, true, "DisplayName")
                                };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every claim row for userId. UserId on each claim is taken from the argument,
        /// not the row. Returns an empty list, never null, when the user has no claims.
        /// </summary>
        private IEnumerable<UserClaim> GetUserClaimsBy(Guid userId)
        {
            var userClaims = new List<UserClaim>();
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSelectUserClaimsByUser;
                    Database.AddParam(dbcmd, "@userId", userId.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            Guid id = Database.GetGuid(row, true, "Id");
                            string type = Database.GetString(row, true, "Type");
                            string value = Database.GetString(row, true, "Value");
                            var claim = new UserClaim
                                {
                                    Id = id,
                                    UserId = userId,
                                    Type = type,
                                    Value = value
                                };

                            userClaims.Add(claim);
                    }
                }
            }
            }
            return userClaims;
        }
    }
}
