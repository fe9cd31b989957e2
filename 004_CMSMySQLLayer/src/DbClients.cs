/*
 * Reads and writes rows of the Clients table, and looks up user_accounts rows by home folder and
 * client id, through parameterised MySQL commands on the connection inherited from DbBase. Every
 * method takes db.lockdb before creating its command, so all commands on this Database run one at
 * a time. GetClients and GetUserAccountsByHomeFolderIdAndClientId are iterators: their query runs
 * only when enumeration starts, and the lock stays held until the caller finishes or disposes the
 * enumerator. The other methods run at once and release the lock on return.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
    public class DbClients : DbBase, IDbClients
    {
        /// <summary>
        /// Has no WHERE clause, so every client row is returned, in whatever order the server
        /// produces.
        /// </summary>
        private const string sqlSelectClients =
            "SELECT ClientID, DisplayName, Disabled, ReelAutoconfirm FROM Clients";

        /// <summary>
        /// ClientID is left out of the column list because GetClient copies it from its argument
        /// instead of reading it back.
        /// </summary>
        private const string sqlSelectClient =
            "SELECT DisplayName, Disabled, ReelAutoconfirm FROM Clients WHERE ClientID = @ClientID LIMIT 1";

        /// <summary>
        /// Only three columns are given, so Disabled, HomeGroupId and any other column take
        /// whatever the table or its triggers supply on insert.
        /// </summary>
        private const string sqlInsertClient =
            "INSERT INTO Clients ( ClientID, DisplayName, ReelAutoconfirm)VALUES (@ClientID, @DisplayName, @ReelAutoconfirm)";

        /// <summary>
        /// LIMIT 1 caps the delete at one row even if the WHERE clause were to match several.
        /// </summary>
        private const string sqlDeleteClient =
            "DELETE FROM Clients WHERE ClientID = @ClientID LIMIT 1";

        private const string sqlUpdateClient =
            "UPDATE Clients SET DisplayName = @DisplayName, Disabled = @Disabled, ReelAutoconfirm = @ReelAutoconfirm WHERE ClientID=@ClientID LIMIT 1";

        /// <summary>
        /// No method in this class uses this statement.
        /// </summary>
        private const string sqlUpdateClientHomeGroup =
            "UPDATE Clients SET HomeGroupId = @HomeGroupId WHERE ClientID=@ClientID LIMIT 1";

        private const string sqlUpdateClientUserGroup =
            "UPDATE Clients SET DisplayName = @DisplayName WHERE ClientID=@ClientID LIMIT 1";

        /// <summary>
        /// Looks in user_accounts, not Clients, and has no ORDER BY, so if several accounts share
        /// the folder id, which ClientId comes back is up to the server.
        /// </summary>
        private const string sqlFindClientIdByFolderId =
            "SELECT ClientId FROM user_accounts WHERE HomeGroupId = @FolderId LIMIT 1";

        /// <summary>
        /// Has no LIMIT, so every account matching both ids is returned.
        /// </summary>
        private const string SqlGetUserAccountsByHomeFolderIdAndClientId =
            "SELECT DisplayName, Login, Password FROM user_accounts WHERE HomeGroupId = @FolderId and ClientId = @ClientId";


        /// <summary>
        /// The Database goes to DbBase, which supplies the db and dbconn members used below.
        /// </summary>
        public DbClients(Database db)
            : base(db)
        { }

        /// <summary>
        /// Nothing runs until the first MoveNext. Each row becomes a new ClientData, yielded one at
        /// a time while the reader is still open.
        /// </summary>
        public IEnumerable<ClientData> GetClients()
        {
            // Repositories built on the same Database share this lock, so each one's commands on
            // the connection are serialised with the others.
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectClients;

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var client = new ClientData()
                            {
                                ClientID = Database.GetGuid(row, true, "ClientID"),
                                DisplayName = Database.GetString(row, true, "DisplayName"),
                                Disabled = Database.GetBoolean(row, true, "Disabled"),
                                ReelAutoconfirm = Database.GetBoolean(row, true, "ReelAutoconfirm")
                            };

                            // Control returns to the caller here with the lock and the open reader
                            // still held. A caller that stops early must dispose the enumerator,
                            // for example by leaving a foreach, to release both.
                            yield return client;
                        }
                    }
                }
            }
        }

        public ClientData GetClient(Guid clientID)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectClient;
                    // Guid.ToString() gives the 36-character hyphenated form, which is the text
                    // compared against the ClientID column.
                    Database.AddParam(dbcmd, "@ClientID", clientID.ToString());

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        // Only the first row is read. The query's LIMIT 1 means there is never a
                        // second.
                        if (row.Read())
                        {
                            // ClientID is taken from the argument, not from the row, because
                            // sqlSelectClient does not select it.
                            var client = new ClientData()
                            {
                                ClientID = clientID,
                                DisplayName = Database.GetString(row, true, "DisplayName"),
                                Disabled = Database.GetBoolean(row, true, "Disabled"),
                                ReelAutoconfirm = Database.GetBoolean(row, true, "ReelAutoconfirm")
                            };
                            return client;
                        }
                        // An unknown id gives null rather than an exception, so callers must check
                        // for it.
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same insert as InsertClient, taking separate values instead of a ClientData.
        /// </summary>
        public void Insert(Guid clientID, string display_name, bool reelAutoconfirm)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlInsertClient;
                    Database.AddParam(dbcmd, "@ClientID", clientID.ToString());
                    Database.AddParam(dbcmd, "@DisplayName", display_name);
                    Database.AddParam(dbcmd, "@ReelAutoconfirm", reelAutoconfirm);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Only ClientID, DisplayName and ReelAutoconfirm are written. The Disabled value of the
        /// passed object is not sent.
        /// </summary>
        public void InsertClient(ClientData client)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlInsertClient;
                    Database.AddParam(dbcmd, "@ClientID", client.ClientID.ToString());
                    Database.AddParam(dbcmd, "@DisplayName", client.DisplayName);
                    Database.AddParam(dbcmd, "@ReelAutoconfirm", client.ReelAutoconfirm);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        public void DeleteClient(Guid clientID)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlDeleteClient;
                    Database.AddParam(dbcmd, "@ClientID", clientID.ToString());
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Overwrites all three editable columns at once. An id with no row changes nothing and
        /// raises no error from the SQL itself.
        /// </summary>
        public void UpdateClient(Guid clientID, string displayName, bool disabled, bool reelAutoconfirm)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlUpdateClient;
                    Database.AddParam(dbcmd, "@ClientID", clientID.ToString());
                    Database.AddParam(dbcmd, "@DisplayName", displayName);
                    Database.AddParam(dbcmd, "@Disabled", disabled);
                    Database.AddParam(dbcmd, "@ReelAutoconfirm", reelAutoconfirm);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Changes only DisplayName and leaves Disabled and ReelAutoconfirm as they are.
        /// </summary>
        public void UpdateClient(Guid clientID, string display_name)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlUpdateClientUserGroup;
                    Database.AddParam(dbcmd, "@ClientID", clientID.ToString());
                    Database.AddParam(dbcmd, "@DisplayName", display_name);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Maps a home folder id to the client of the first user account whose HomeGroupId matches
        /// it. The result is null when no account matches.
        /// </summary>
        public Guid? FindClientIdByFolderId(Guid folderId)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlFindClientIdByFolderId;
                    Database.AddParam(dbcmd, "@FolderId", folderId.ToString());

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            // The SELECT names the column ClientId while this reads "ClientID".
                            // MySQL column names are not case-sensitive, so both name the same
                            // column.
                            return Database.GetGuid(row, true, "ClientID");
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Deferred like GetClients, so the lock is held while the caller enumerates. Yields zero
        /// or more accounts, each with its display name, login and password strings.
        /// </summary>
        public IEnumerable<UserAccount> GetUserAccountsByHomeFolderIdAndClientId(Guid homeFolderId, Guid clientId)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlGetUserAccountsByHomeFolderIdAndClientId;
                    // Both ids are bound as strings. A row must match both HomeGroupId and
                    // ClientId to be returned.
                    Database.AddParam(dbcmd, "@FolderId", homeFolderId.ToString());
                    Database.AddParam(dbcmd, "@ClientId", clientId.ToString());
                    using (var row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var client = new UserAccount()
                            {
                                Name = Database.GetString(row, true, "DisplayName"),
                                Login = Database.GetString(row, true, "Login"),
                                Password = Database.GetString(row, true, "Password"),
                            };
                            yield return client;
                        }
                    }
                }
            }
        }
    }
}
