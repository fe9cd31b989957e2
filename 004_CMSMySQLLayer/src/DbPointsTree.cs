/*
 * Keeps a tree of points and groups in the PointsTree table, where each row points at its parent
 * through ParentID, and offers insert, rename, delete, move and several read queries over it. Each
 * query takes the shared db.lockdb lock, builds one parameterised command on the shared connection
 * and runs it through the DbBase TryExecute helpers, which log a failure, reopen the connection
 * and run the command once more. GUID parameters are sent as strings. Guid.Empty is kept for one
 * special root, which CreateUnconnectedPlayersRoot creates through the allowEmptyId switch of
 * Insert; rename, delete and move all refuse that id.
 */
#region Usings
using CMSMySQLLayer;
using DbLayer.Interface;
using System;
using System.Collections.Generic;
using System.Data;
using DbLayer.DTO;
#endregion

namespace CMSMySQLLayer
{
    /// <summary>
    /// Holds no state of its own besides the inherited db, so instances built over the same
    /// Database share its connection and lock.
    /// </summary>
    public class DbPointsTree : DbBase, IDbPointsTree
    {
        #region Consts
        // Select
        private const string sqlSelectNameByID = "SELECT Name FROM PointsTree WHERE PointsTreeID=@guid";
        // Insert
        private const string sqlInsert = "INSERT INTO PointsTree (PointsTreeID, ParentID, Name) VALUES (@id,          @parent,  @name)";
        // Update name
        private const string sqlUpdateName = "UPDATE PointsTree SET Name=@name WHERE PointsTreeID = @pid LIMIT 1";
        // Delete
        private const string sqlDelete = "DELETE FROM PointsTree WHERE PointsTreeID = @id LIMIT 1";
        // Select roots
        private const string sqlSelectRoots = "SELECT PointsTreeID, Name FROM PointsTree WHERE ParentID=@parent";
        // Move
        private const string sqlMove = "UPDATE PointsTree SET ParentID=@parent WHERE PointsTreeId = @pid LIMIT 1";
        // Select parent by ID
        private const string sqlSelectParentByID = "SELECT ParentID FROM PointsTree WHERE PointsTreeID=@guid LIMIT 1";
        // Select children of a ID
        private const string sqlSelectChildren = "SELECT PointsTreeID FROM PointsTree WHERE ParentID = @parent";
        // Select all
        private const string sqlSelectAll = "SELECT PointsTreeID, Name, ParentID FROM PointsTree ";

        /// <summary>
        /// Name stored for the Guid.Empty root when CreateUnconnectedPlayersRoot has to create it.
        /// </summary>
        private const string NEW_PLAYERS_GROUP_NAME = "Новые точки вещания";
        #endregion

        /// <summary>
        /// The Database passed here supplies the connection and the lock object that every query
        /// below uses.
        /// </summary>
        public DbPointsTree(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Gets the name by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        private string GetNameById(Guid id)
        {
            // The lock serialises use of the single shared connection; the command is both created
            // and executed while it is held.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectNameByID;
                    Database.AddParam(dbcmd, "@guid", id.ToString());
                    // ExecuteScalar yields null when no row matches, and the cast keeps that null;
                    // CreateUnconnectedPlayersRoot relies on this to detect a missing root.
                    return (string)TryExecuteScalar(dbcmd);
                }
            }
        }


        /// <summary>
        /// Creates the unconnected players root. Such root should be onwed by CMS it self with ID Guid.Empty
        /// </summary>
        public void CreateUnconnectedPlayersRoot()
        {
            // Try select this root and if there is no - create it
            if (GetNameById(Guid.Empty) == null)
            {
                // The root is inserted with both id and parent set to Guid.Empty, so it is its own
                // parent; as a result GetLayers(Guid.Empty) and GetChildren(Guid.Empty) list this
                // root among the rows they return.
                Insert(Guid.Empty, Guid.Empty, NEW_PLAYERS_GROUP_NAME, true);
            }
        }


        /// <summary>
        /// Inserts the specified database.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="allowEmptyId">if set to <c>true</c> [allow empty identifier].</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// id
        /// </exception>
        public void Insert(Guid id, Guid parent, string name, bool allowEmptyId = false)
        {
            // Guid.Empty is refused unless the caller opts in, keeping that id for the special
            // root. Parent and name are not checked, so a Guid.Empty parent files the row beside
            // the special root under ParentID Guid.Empty.
            if (id == Guid.Empty && allowEmptyId == false)
            {
                throw new ArgumentOutOfRangeException("id");
            }
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlInsert;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    Database.AddParam(dbcmd, "@parent", parent.ToString());
                    Database.AddParam(dbcmd, "@name", name);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Updates the name.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// id
        /// </exception>
        public void UpdateName(Guid id, String name)
        {
            // Renaming the special root is refused. LIMIT 1 caps the update at one row, and an
            // unknown id changes nothing and raises no error.
            if (id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlUpdateName;
                    Database.AddParam(dbcmd, "@pid", id.ToString());
                    Database.AddParam(dbcmd, "@name", name);
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// id
        /// </exception>
        public void Delete(Guid id)
        {
            // The special root cannot be deleted here. The statement removes at most one row by
            // its id and does not touch rows whose ParentID points at it.
            if (id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlDelete;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Gets the point rows with the given parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns></returns>
        public IEnumerable<PlayersData> GetLayers(Guid parent)
        {
            // This is an iterator: nothing runs until the caller starts enumerating, and the lock,
            // command and reader then stay held until enumeration ends or the enumerator is
            // disposed, so callers must finish or dispose it promptly to let other queries run.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectRoots;
                    Database.AddParam(dbcmd, "@parent", parent.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            // parent is copied from the argument instead of being read, since
                            // every matched row has that ParentID; player stays Guid.Empty because
                            // the query reads no player value.
                            var pd = new PlayersData
                            {
                                point = Database.GetGuid(row, true, "PointsTreeID"),
                                parent = parent,
                                player = Guid.Empty,
                                name = Database.GetString(row, true, "Name"),
                            };
                            yield return pd;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Moves the player or point to new parent.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="newParent">The new parent.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// id
        /// </exception>
        public void MovePoint(Guid id, Guid newParent)
        {
            // Moving the special root is refused; newParent is written as given, without checking
            // that such a row exists.
            if (id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("id");
            }

            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlMove;
                    Database.AddParam(dbcmd, "@pid", id.ToString());
                    Database.AddParam(dbcmd, "@parent", newParent.ToString());
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Gets the parent identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public Guid GetParentId(Guid id)
        {
            // LIMIT 1 means at most one row comes back.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectParentByID;
                    Database.AddParam(dbcmd, "@guid", id.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        // The body returns on the first row, so the loop runs at most once; with
                        // no row the method falls through to Guid.Empty. A caller therefore cannot
                        // tell an unknown id from a row whose parent is Guid.Empty, such as the
                        // special root.
                        while (row.Read())
                        {
                            return Database.GetGuid(row, true, "ParentID");
                        }
                        return Guid.Empty;
                    }
                }
            }
        }


        /// <summary>
        /// Gets the children.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public IEnumerable<Guid> GetChildren(Guid id)
        {
            // Returns only direct children, not deeper descendants; like GetLayers it is a lazy
            // iterator that holds the lock and reader until enumeration finishes.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectChildren;
                    Database.AddParam(dbcmd, "@parent", id.ToString());
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            yield return Database.GetGuid(row, true, "PointsTreeID");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all points and groups.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PlayersData> GetAll()
        {
            // There is no ORDER BY, so rows come in whatever order the database returns and a
            // child may arrive before its parent; the special root comes back with parent
            // Guid.Empty, pointing at itself.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectAll;
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            var pd = new PlayersData
                            {
                                point = Database.GetGuid(row, true, "PointsTreeID"),
                                parent = Database.GetGuid(row, true, "ParentID"),
                                player = Guid.Empty,
                                name = Database.GetString(row, true, "Name"),
                            };
                            yield return pd;
                        }
                    }
                }
            }
        }


    }
}
