using System;
using System.Collections.Generic;
using System.Data;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
  public class DbUpdatedZones : DbBase, IDbUpdatedZones
  {
    #region Sql
    
    const string sqlSelectZones = @"SELECT ZoneID FROM UpdatedZones";
    const string sqlLock = @"LOCK TABLES UpdatedZones WRITE";
    const string sqlUnLock = @"UNLOCK TABLES";
    const string sqlDeleteAll = @"DELETE FROM UpdatedZones";

    #endregion

    public DbUpdatedZones(Database db) : base(db)
    {
    }

    public void Lock()
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          command.CommandText = sqlLock;
          TryExecuteNonQuery(command);
        }
      }
    }

    public void UnLock()
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          command.CommandText = sqlUnLock;
          TryExecuteNonQuery(command);
        }
      }
    }

    public void Clear()
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          command.CommandText = sqlDeleteAll;
          TryExecuteNonQuery(command);
        }
      }
    }

    public IEnumerable<Guid> GetZones()
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = sqlSelectZones;
          using (var row = TryExecuteReader(dbcmd))
          while (row.Read())
          {
            Guid zoneList = Database.GetGuid(row, true, "ZoneID");
            yield return zoneList;
          }
        }
      }
    }
  }
}
