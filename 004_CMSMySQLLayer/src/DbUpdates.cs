/*
 * Looks up update records in the Updates table: the newest entry of a release channel, or the URI
 * stored for one update id. Both queries run on the shared connection under db.lockdb, and each
 * returns after the lock is released.
 */
using System;
using System.Data;
using DbLayer.DTO;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
    public class DbUpdates : DbBase, IDbUpdates
    {
        private const string sqlSelectUpdates = "SELECT UpdateID, URI, Version, VersionNumber FROM Updates WHERE Channel=@Channel ORDER BY VersionNumber DESC LIMIT 1";
        private const string sqlSelectUriById = "SELECT URI FROM Updates WHERE UpdateID=@id LIMIT 1";        

        public DbUpdates(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Returns the row with the highest VersionNumber for the channel. When the channel has no
        /// rows, the freshly constructed UpdateData comes back with its fields unset.
        /// </summary>
        public UpdateData GetUpdateData(string channel)
        {
            lock (db.lockdb)
            {
                UpdateData updateData = new UpdateData();

                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectUpdates;
                    Database.AddParam(dbcmd, "@Channel", channel);
                    using (IDataReader row = TryExecuteReader(dbcmd))
                    {
                        if (row.Read())
                        {
                            updateData.URI = Database.GetString(row, true, "URI");
                            updateData.Version = Database.GetString(row, true, "Version");
                            updateData.VersionNumber = Database.GetInt(row, true, "VersionNumber");
                            updateData.UpdateID = Database.GetGuid(row, true, "UpdateID");
                        }
                    }
                }

                return updateData;
            }
        }

        /// <summary>
        /// Returns the URI of one update id as a scalar; LIMIT 1 keeps the result to a single row.
        /// </summary>
        public string GetUpdateUri(Guid id)
        {
            lock (db.lockdb)
            {
                String retVal;

                using (IDbCommand dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectUriById;
                    Database.AddParam(dbcmd, "@id", id.ToString());
                    retVal = (String)TryExecuteScalar(dbcmd);
                }

                return retVal;
            }
        }
    }
}
