using DbLayer.Interface;
using System;
using System.Data;
using Common.Logging;

namespace CMSMySQLLayer
{
    /// <summary>
    /// Shared base for the table classes. It serialises access through db.lockdb and retries failed
    /// commands once after reopening the connection.
    /// </summary>
    public class DbBase
    {
        protected IDatabase db;

        public IDbConnection dbconn
        {
            // Every read returns db's current connection, so commands built after a reconnect use
            // the new one.
            get { return db.Dbcon; }
        }

        public DbBase(IDatabase db)
        {
            this.db = db;
        }


        /// <summary>
        /// Process non query
        /// </summary>
        /// <param name="command">The command.</param>
        protected void ProcessNonQuery(string command)
        {
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = command;

                    // Execute non query
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }

        /// <summary>
        /// Processes the non query by guid.
        /// </summary>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="command">The command.</param>
        protected void ProcessNonQueryByID(Guid guid, string command, string paramId)
        {
            // The id is bound as its string form under paramId, which must match the placeholder
            // in the command text.
            lock (db.lockdb)
            {
                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = command;
                    Database.AddParam(dbcmd, paramId, guid.ToString());
                    TryExecuteNonQuery(dbcmd);
                }
            }
        }


        /// <summary>
        /// Try to execute given IDBCommand in sequential mode causing connection
        /// to enter reconnect state in case of troubles.
        /// </summary>
        /// <param name="cmd">The command.</param>
        protected IDataReader TryExecuteSequentialReader(IDbCommand cmd)
        {
            // A retry after a failure uses the default behavior, not SequentialAccess, so the
            // returned reader may differ in access mode.
            try
            {
                return cmd.ExecuteReader(System.Data.CommandBehavior.SequentialAccess);
            }
            catch (System.Data.Common.DbException dbe)
            {
                Logger.Error("ExecuteReader database error", dbe);
                // Any exception triggers exactly one reconnect and retry with the same command. If
                // the retry throws, that exception reaches the caller and the first one is only
                // logged.
                db.OpenConnection();
                return cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                Logger.Error("ExecuteReader generic error", e);
                db.OpenConnection();
                return cmd.ExecuteReader();
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Try to execute given IDBCommand causing connection to enter
        /// reconnect state in case of troubles.
        /// </summary>
        /// <param name="cmd">The command.</param>
        protected IDataReader TryExecuteReader(IDbCommand cmd)
        {
            try
            {
                return cmd.ExecuteReader();
            }
            catch (System.Data.Common.DbException dbe)
            {
                Logger.Error("ExecuteReader database error", dbe);
                db.OpenConnection();
                return cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                Logger.Error("ExecuteReader generic error", e);
                db.OpenConnection();
                return cmd.ExecuteReader();
            }
        }


        /// <summary>
        /// Try to execute given IDBCommand causing connection to enter
        /// reconnect state in case of troubles.
        /// </summary>
        /// <param name="cmd">The command.</param>
        protected int TryExecuteNonQuery(IDbCommand cmd)
        {
            // A non-idempotent statement may be run twice if the first attempt changed data before
            // failing.
            try
            {
                return cmd.ExecuteNonQuery();
            }
            catch (System.Data.Common.DbException dbe)
            {
                Logger.Error("ExecuteNonQuery database error", dbe);
                db.OpenConnection();
                return cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Logger.Error("ExecuteNonQuery generic error", e);
                db.OpenConnection();
                return cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Try to execute given IDBCommand causing connection to enter
        /// reconnect state in case of troubles.
        /// </summary>
        /// <param name="cmd">The command.</param>
        protected object TryExecuteScalar(IDbCommand cmd)
        {
            try
            {
                // Null means no row; DBNull means a row with a NULL value.
                return cmd.ExecuteScalar();
            }
            catch (System.Data.Common.DbException dbe)
            {
                Logger.Error("ExecuteScalar database error", dbe);
                db.OpenConnection();
                return cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                Logger.Error("ExecuteScalar generic error", e);
                db.OpenConnection();
                return cmd.ExecuteScalar();
            }
        }
    }
}
