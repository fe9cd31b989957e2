/*
 * Wraps one MySQL connection and hands out repository objects that all run their commands over it.
 * The constructors build or take a connection string and open the connection at once, so a new
 * instance is either connected or has thrown. Each repository property returns a fresh object
 * bound to this instance. Three of them wrap the repository in a logging decorator that gets its
 * own user event log repository. Work is serialised through the shared lockdb object, which
 * OpenConnection and Transaction also hold, and the static Get* helpers turn reader columns into
 * CLR values with fixed defaults for NULL.
 */
using System;
using System.Text;
using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using DbLayer.Interface;
using MySql.Data.Types;

using CMSMySQLLayer.Logging;
using Common.Logging;
using System.Reflection;

namespace CMSMySQLLayer
{       
    public class Database : IDatabase, IDisposable
    {
        /// <summary>
        /// The single connection behind every repository made from this instance; OpenConnection
        /// creates it only while it is null and afterwards reopens the same object.
        /// </summary>
        private volatile IDbConnection dbcon;
        /// <summary>
        /// True while a Transaction call is running its action, so that a nested call on the same
        /// thread joins the running transaction instead of beginning a second one.
        /// </summary>
        private volatile bool _transaction;
        /// <summary>
        /// Kept so OpenConnection can reconnect with the same settings and Db can open an
        /// independent second connection.
        /// </summary>
        private string _ConnectionString;

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string _dbname = "CMSos";
        /// <summary>
        /// Monitor object shared with repositories through lockdb; because OpenConnection and
        /// Transaction take it, a reconnect and a transaction never overlap.
        /// </summary>
        private object _lockdb = new object();

        public Database(string connectionString)
        {
            _ConnectionString = connectionString;
            // Connects at once, so an unreachable server or bad credentials make the constructor
            // throw.
            OpenConnection();
        }

        /// <summary>
        /// Генерация Строки подключени. Установка соединения
        /// </summary>
        /// <param name="server">IP сервера БД</param>
        /// <param name="user">Пользователь</param>
        /// <param name="password">Пароль</param>
        /// <param name="port">Номер порта</param>
        public Database(string server, string dbname, string user, string password, string port = "3306")
        {
            // Only a null dbname falls back to the constant; an empty string is kept as given.
            dbname = dbname ?? _dbname;

            // Pooling is off, so Close ends the server session. Both timeouts are 6000. Allow User
            // Variables lets SQL text use @name session variables alongside bound parameters.
            _ConnectionString = "Server=" + server +
                                ";Port=" + port +
                                ";Database=" + dbname +
                                ";User ID=" + user +
                                ";Password=" + password +
                                ";Pooling=false" +
                                ";CharSet=utf8" +
                                ";default command timeout=6000" +
                                ";Connection Timeout=6000" +
                                ";UseCompression=True" +
                                ";Allow User Variables=True";

            OpenConnection();
        }

        /// <summary>
        /// Установка и открытие соединения с БД
        /// </summary>
        public void OpenConnection()
        {
            // Held so a reconnect cannot run while another holder of lockdb is using the
            // connection.
            lock (lockdb)
            {
                // The first call creates the connection; later calls reuse the same object and
                // close it first if it is open, which drops any reader or transaction open on it.
                if (dbcon == null)
                    dbcon = new MySqlConnection(_ConnectionString);

                else
                {
                    Logger.DebugFormat("Connection state {0}", dbcon.State);
                    if (dbcon.State == System.Data.ConnectionState.Open)
                        dbcon.Close();
                }

                // Reached in every branch, so the method always ends with an Open attempt on the
                // one connection object.
                dbcon.Open();
            }
        }

        /// <summary>
        /// Exposes the private lock so repositories can serialise their commands with
        /// OpenConnection and Transaction.
        /// </summary>
        public object lockdb
        {
            get { return _lockdb; }
        }

        public IDbConnection Dbcon
        {
            get { return dbcon; }
        }

        public IDbPlayers Players
        {
            get
            {
                // Each read of the property builds a new events repository, a new players
                // repository and a decorator over both, so repeated reads give distinct objects on
                // the same connection.
                var userEventLogs = new DbUserEventLogs(this);
                var players = new DbPlayers(this);
                var decorator = new LogDbPlayers(userEventLogs, players);
                return decorator;
            }
        }

        public IDbClients Clients
        {
            get { return new DbClients(this); }
        }

        public IDbDesigns Designs
        {
            get { return new DbDesigns(this); }
        }

        public IDbZoneLoopSpots ZoneLoopSpots
        {
            get { return new DbZoneLoopSpots(this); }
        }

        public IDbZoneLoops ZoneLoops
        {
            get { return new DbZoneLoops(this); }
        }

        public IDbPointsTree PointsTree
        {
            get { return new DbPointsTree(this); }
        }

        public IDbBundles Bundles
        {
            get 
            {
                // Same decorator pattern as Players: every read gives a fresh logging wrapper
                // around a fresh bundles repository.
                var userEventLogs = new DbUserEventLogs(this);
                var bundles = new DbBundles(this);
                var decorator = new LogDbBundles(userEventLogs, bundles);
                return decorator;
            }
        }

        public IDbReels Reels
        {
            get { return new DbReels(this); }
        }

        public IDbPlayLog PlayLogs
        {
            get { return new DbPlayLog(this); }
        }

        public IDbUpdates Updates
        {
            get { return new DbUpdates(this); }
        }

        public IDbUserAccounts UserAccounts
        {
            get 
            {
                // Same decorator pattern again, here around the user accounts repository.
                var userEventLogs = new DbUserEventLogs(this);
                var userAccounts = new DbUserAccounts(this);
                var decorator = new LogDbUserAccounts(userEventLogs, userAccounts);
                return decorator;
            }
        }

        public IDbUserEventLogs UserEventLogs
        {
            get { return new DbUserEventLogs(this); }
        }

        public IDbPlaylistExt PlaylistExt
        {
            get { return new DbPlaylistExt(this); }
        }

        public IDbUpdatedZones UpdatedZones
        {
            get { return new DbUpdatedZones(this); }
        }

        public IDbEventLog EventLog
        {
            get { return new DbEventLog(this); }
        }

        public IDbRequests Requests
        {
            get { return new DbRequests(this); }
        }

        public IDbCopyrightTypesRepository CopyrightTypes
        {
            get { return new DbCopyrightTypesRepository(this); }
        }

        public IDatabase Db
        {
            // Returns a separate Database with its own newly opened connection, not this instance,
            // so work through it stays outside this instance's lock and transactions.
            get { return new Database(_ConnectionString); }
        }

        public IDbPlayerServiceState DbPlayerServiceState { get { return new DbPlayerServiceState(this); } }

        /// <summary>
        /// Выполнение транзакции 
        /// </summary>
        public void Transaction(string name, Action action)
        {
            // Monitor locks are re-entrant, so an action that calls Transaction again on the same
            // thread passes this lock and takes the nested branch. Another thread waits here until
            // the whole outer transaction ends.
            lock (lockdb)
            {
                // Nested call: the action's changes commit or roll back with the outer
                // transaction, and an exception from it travels up to the outer rollback.
                if (_transaction)
                {
                    Logger.DebugFormat("Skip nested transaction {0}", name);
                    action();
                    return;
                }

                IDbTransaction tran = null;

                try
                {
                    // Set before BeginTransaction so a nested call made from inside the action
                    // sees it. It is cleared in finally even when begin or commit throws.
                    _transaction = true;
                    // Only the empty string turns off this debug logging; a null name is still
                    // logged.
                    if (name != String.Empty)
                    {
                        Logger.DebugFormat("Starting {0}", name);
                    }
                    // Begun on the shared connection, and the action's repository commands run
                    // over that same connection while it is open.
                    tran = dbcon.BeginTransaction();
                    action();
                    tran.Commit();
                    if (name != String.Empty)
                    {
                        Logger.DebugFormat("Finished {0}", name);
                    }
                    
                    return;
                }
                catch (Exception e)
                {
                    // tran is still null when BeginTransaction itself failed, so there is nothing
                    // to roll back and the exception goes straight out.
                    if (tran != null)
                    {
                        if (name != String.Empty)
                        {
                            Logger.DebugFormat("Rollback {0}", name);
                        }
                        tran.Rollback();
                    }

                    throw e;
                }
                finally
                {
                    _transaction = false;
                }
            }
        }

        public static void AddParam(IDbCommand dbcmd, string name, object data)
        {
            IDbDataParameter param = dbcmd.CreateParameter();
            param.ParameterName = name;
            param.Value = data;
            dbcmd.Parameters.Add(param);
        }

        public static void AddGeometryParam(IDbCommand dbcmd, string name, double latitude, double longitude)
        {
            // Параметр geometry point
            var param = new MySqlParameter(name, MySqlDbType.Geometry);
            // The point takes latitude as its first coordinate and longitude as its second.
            var point = new MySqlGeometry(latitude, longitude);
            param.Value = point;
            dbcmd.Parameters.Add(param);
        }

        /// <summary>
        /// All Get* helpers share one pattern. When read is false the reader is not touched and a
        /// default comes back. Otherwise the column is found by name, where GetOrdinal throws on an
        /// unknown name, and NULL maps to a default. Here both cases give an empty string, so NULL
        /// and '' look the same.
        /// </summary>
        public static string GetString(IDataReader row, bool read, string name)
        {
            string s;

            if (read)
            {
                int n = row.GetOrdinal(name);
                s = row.IsDBNull(n) ? string.Empty : row.GetString(n);
            }
            else
                s = string.Empty;

            return s;
        }

        public static double GetDouble(IDataReader row, bool read, string name)
        {
            double x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                // Unlike the other numeric helpers, NULL yields double.MinValue while read=false
                // yields 0.
                x = row.IsDBNull(n) ? double.MinValue : row.GetDouble(n);
            }
            else
                x = 0;

            return x;
        }

        public static long GetLong(IDataReader row, bool read, string name)
        {
            long x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                x = row.IsDBNull(n) ? 0 : row.GetInt64(n);
            }
            else
                x = 0;

            return x;
        }

        public static int GetInt(IDataReader row, bool read, string name)
        {
            int x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                x = row.IsDBNull(n) ? 0 : row.GetInt32(n);
            }
            else
                x = 0;

            return x;
        }

        public static decimal GetDecimal(IDataReader row, bool read, string name)
        {
            decimal x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                x = row.IsDBNull(n) ? 0 : row.GetDecimal(n);
            }
            else
                x = 0;

            return x;
        }

        public static bool GetBoolean(IDataReader row, bool read, string name)
        {
            bool x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                x = row.IsDBNull(n) ? false : row.GetBoolean(n);
            }
            else
                x = false;

            return x;
        }

        public static Guid GetGuid(IDataReader row, bool read, string name)
        {
            Guid x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                x = row.IsDBNull(n) ? Guid.Empty : row.GetGuid(n);
            }
            else
                x = Guid.Empty;

            return x;
        }

        public static Guid? GetNullableGuid(IDataReader row, bool read, string name)
        {
            Guid? x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                // NULL and read=false both give null, which keeps NULL apart from a stored
                // Guid.Empty, something GetGuid cannot do.
                x = row.IsDBNull(n) ? default(Guid?) : row.GetGuid(n);
            }
            else
                x = null;

            return x;
        }

        public static DateTime GetDateTime(IDataReader row, bool read, string name)
        {
            DateTime x;

            if (read)
            {
                int n = row.GetOrdinal(name);
                // A NULL date comes back as DateTime.MinValue with Unspecified kind.
                x = row.IsDBNull(n) ? DateTime.MinValue : row.GetDateTime(n);
            }
            else
                x = DateTime.MinValue;

            return x;
        }

        /// <summary>
        /// Copies up to length bytes from the start of the column into the caller's buffer and
        /// returns that same buffer. NULL gives null and read=false a new empty array, so callers
        /// face three outcomes. The buffer must hold length bytes, and bytes past a shorter column
        /// keep their old content.
        /// </summary>
        public static byte[] GetBytes(IDataReader row, bool read, string name, byte[] buf, int length)
        {
            if (read)
            {
                int n = row.GetOrdinal(name);

                if (row.IsDBNull(n))
                    return null;

                row.GetBytes(n, 0, buf, 0, length);
                return buf;
            }

            return new byte[0];
        }

        public static int GetDataLength(IDataReader row, bool read, string name)
        {
            if (read)
            {
                int n = row.GetOrdinal(name);

                if (row.IsDBNull(n))
                    return 0;

                // With a null buffer IDataRecord.GetBytes copies nothing and returns the field's
                // total length, which suits sizing the buffer handed to GetBytes.
                return (int)row.GetBytes(n, 0, null, 0, 0);
            }

            return 0;
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so it runs only through an IDisposable reference such as a
        /// using block. It closes the connection, and OpenConnection can reopen it later.
        /// </summary>
        void IDisposable.Dispose()
        {
            dbcon.Close();
        }

        #endregion
    }
}
