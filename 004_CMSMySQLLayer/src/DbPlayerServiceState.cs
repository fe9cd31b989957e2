/*
 * Stores and reads the service state of each player, using the
 * player_player_service_state_relations table and the player_service_state lookup table. Each
 * method takes db.lockdb before using the shared connection. GetAvailablePlayerServiceStates is an
 * iterator, so it holds that lock until enumeration ends or the enumerator is disposed.
 * SetPlayerServiceState writes with an upsert, and GetPlayerServiceState reads back the stored
 * state id and its UpdatedTimestamp.
 */
using System;
using System.Collections.Generic;
using System.Data;

using DbLayer.Interface;

namespace CMSMySQLLayer
{
    public class DbPlayerServiceState : DbBase, IDbPlayerServiceState
    {
        /// <summary>
        /// An upsert. When the insert hits an existing key, only ServiceStateId is replaced, so
        /// calling it again for the same key updates that row instead of failing.
        /// </summary>
        private const string SqlSetPlayerServiceState =
            "INSERT INTO player_player_service_state_relations (PlayerId, ServiceStateId) VALUES (@PlayerId, @ServiceStateId) ON DUPLICATE KEY UPDATE ServiceStateId=@ServiceStateId;";

        /// <summary>
        /// Has no LIMIT. GetPlayerServiceState reads only the first row returned.
        /// </summary>
        private const string SqlGetPlayerServiceState =
            "SELECT PlayerId, ServiceStateId, UpdatedTimestamp FROM player_player_service_state_relations WHERE PlayerId=@PlayerId;";

        private const string SqlGetAvailablePlayerServiceStates =
            "SELECT Id FROM player_service_state;";

        public DbPlayerServiceState(Database db) : base(db)
        { }

        /// <summary>
        /// Yields the Id of each row in the lookup table. With only the three rows inserted by
        /// update75, it yields 0, 1 and 2.
        /// </summary>
        public IEnumerable<int> GetAvailablePlayerServiceStates()
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlGetAvailablePlayerServiceStates;
                    using (var row = TryExecuteReader(dbcmd))
                    {
                        while (row.Read())
                        {
                            yield return Database.GetInt(row, true, "Id");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the player has no stored state. Otherwise it returns the state id and
        /// the time taken from UpdatedTimestamp.
        /// </summary>
        public PlayerServiceState GetPlayerServiceState(Guid playerId)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlGetPlayerServiceState;
                    Database.AddParam(dbcmd, "@PlayerId", playerId.ToString());

                    using (var row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            // PlayerId is selected but not copied. The returned object holds only
                            // the state id and the timestamp.
                            var playerServiceState = new PlayerServiceState()
                            {
                                StateId = Database.GetInt(row, true, "ServiceStateId"),
                                Updated = Database.GetDateTime(row, true, "UpdatedTimestamp"),
                            };
                            return playerServiceState;
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// The state id is not checked here against GetAvailablePlayerServiceStates before it is
        /// written.
        /// </summary>
        public void SetPlayerServiceState(Guid playerId, int serviceStateId)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = SqlSetPlayerServiceState;
                    Database.AddParam(dbcmd, "@PlayerId", playerId.ToString());
                    // The int is bound as its decimal text, for example 2 becomes "2", and MySQL
                    // converts it for the column.
                    Database.AddParam(dbcmd, "@ServiceStateId", serviceStateId.ToString());

                    TryExecuteNonQuery(dbcmd);
                }
            }
        }
    }
}
