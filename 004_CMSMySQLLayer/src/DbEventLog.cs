using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Common.Logging;
using DbLayer.DTO;
using DbLayer.Interface;
using Hyena;
using MySql.Data.MySqlClient;

namespace CMSMySQLLayer
{
  public class DbEventLog : DbBase, IDbEventLog
  {
    #region Sql
    private const string sqlInsertBegin = @"INSERT IGNORE INTO `CMSos`.`CoreEventLog` (`PlayerID`, `EventID`, `SourceID`, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc`) VALUES ";
    private const string sqlInsertDataFormat = @"(@playerID, @EventID{0}, @SourceID{0}, @Log{0}, @Level{0}, @Code{0}, @Data{0}, @Exception{0}, @LoggedUtc{0}),";
    private const string sqlInsertEnd = @"";
    private const string sqlInsert = @"INSERT IGNORE INTO `CMSos`.`CoreEventLog` (`PlayerID`, `EventID`, `SourceID`, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc`) VALUES (@playerID, @EventID, @SourceID, @Log, @Level, @Code, @Data, @Exception, @LoggedUtc)";

    private const string sqlInsertSourceBegin = @"INSERT IGNORE INTO `CMSos`.`CoreEventSource` (`SourceID`, `Name`) VALUES ";
    private const string sqlInsertSourceDataFormat = @"(@SourceID{0}, @Name{0}),";
    private const string sqlInsertSourceEnd = @"";

    private const string sqlSelectAllEventLogData = @"SELECT `PlayerID`, `EventID`, `SourceID`, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc` FROM CoreEventLog ORDER BY LoggedUtc";
    private const string sqlSelectAllEventLogDataByPlayer = @"SELECT `EventID`, `SourceID`, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc` FROM CoreEventLog WHERE `PlayerID` = @pid ORDER BY LoggedUtc";
    private const string SqlSelectPageEventLogDataByPlayer = @"SELECT `EventID`, CoreEventSource.Name as SourceID, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc` FROM CoreEventLog inner join CoreEventSource on CoreEventLog.SourceID =  CoreEventSource.SourceID WHERE `PlayerID` = @pid ORDER BY LoggedUtc LIMIT {0}, {1}";
    private const string SqlSelectEventLogDataByPlayerForDateRange = @"SELECT `EventID`, `Log`, `Level`, `Code`, `Data` ,`Exception` ,`LoggedUtc` FROM CoreEventLog WHERE `PlayerID` = @pid AND `LoggedUtc` BETWEEN @dateFrom AND @dateTo ORDER BY LoggedUtc DESC";
    private const string sqlDeleteOldEventLog = @"DELETE FROM CoreEventLog WHERE LoggedUtc < @loggedTooOld";

    private const string sqlGetLastEventTime = @"SELECT MAX(LoggedUtc) FROM CoreEventLog WHERE PlayerID=@playerID";

    private const string SqlBackupData = @"UPDATE CoreEventLog SET Data=@data WHERE (PlayerID=@PlayerID AND EventID=@EventID)";
    private const string SqlBackupMultipleUrnsHeader = @"UPDATE CoreEventLog SET Data=CASE EventID ";
    private const string SqlBackupMultipleUrnsBodyTemplate = @"WHEN @id THEN @newData";
    private const string SqlBackupMultipleUrnsFooter = @"END WHERE (PlayerID=@PlayerID AND EventID IN (@eventID))";

    #endregion

    public DbEventLog(Database db)
      : base(db)
    {
    }

    public void Insert(Guid playerID, IEnumerable<EventLog> EventLogs)
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          StringBuilder insertEventtSql = new StringBuilder(sqlInsertBegin);
          Database.AddParam(command, "@playerID", playerID.ToString());
          int index = 0;
          foreach (var EventLog in EventLogs)
          {
            insertEventtSql.AppendFormat(sqlInsertDataFormat, index);
            Database.AddParam(command, "@EventID" + index, EventLog.EventID.ToString());
            Database.AddParam(command, "@SourceID" + index, EventLog.SourceID.ToString());
            Database.AddParam(command, "@Log" + index, EventLog.Log.ToString());
            Database.AddParam(command, "@Level" + index, EventLog.Level.ToString());
            Database.AddParam(command, "@Code" + index, EventLog.Code.ToString());
            Database.AddParam(command, "@Data" + index, EventLog.Data ?? string.Empty);
            Database.AddParam(command, "@Exception" + index, EventLog.Exception ?? string.Empty);
            Database.AddParam(command, "@LoggedUtc" + index, EventLog.LoggedUtc.ToString());
            index++;
          }
          insertEventtSql.Remove(insertEventtSql.Length - 1, 1);
          insertEventtSql.Append(sqlInsertEnd);
          command.CommandText = insertEventtSql.ToString();
          this.TryExecuteNonQuery(command);
        }
      }
    }
  	
		public void Insert(Guid playerID, EventLog EventLog)
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          command.CommandText = sqlInsert;
          Database.AddParam(command, "@playerID", playerID.ToString());
          Database.AddParam(command, "@EventID", EventLog.EventID.ToString());
          Database.AddParam(command, "@SourceID", EventLog.SourceID.ToString());
          Database.AddParam(command, "@Log", EventLog.Log.ToString());
          Database.AddParam(command, "@Level", EventLog.Level.ToString());
          Database.AddParam(command, "@Code", EventLog.Code.ToString());
          Database.AddParam(command, "@LoggedUtc", EventLog.LoggedUtc.ToString());
          Database.AddParam(command, "@Exception", string.Empty);
          Database.AddParam(command, "@Data", EventLog.Data);
          this.TryExecuteNonQuery(command);
        }
      }
    }

    public void InsertSources(IEnumerable<EventSource> EventLogs)
    {
      lock (db.lockdb)
      {
        using (var command = dbconn.CreateCommand())
        {
          StringBuilder insertEventtSql = new StringBuilder(sqlInsertSourceBegin);
          int index = 0;
          foreach (var EventLog in EventLogs)
          {
            insertEventtSql.AppendFormat(sqlInsertSourceDataFormat, index);
            Database.AddParam(command, "@SourceID" + index, EventLog.SourceID.ToString());
            Database.AddParam(command, "@Name" + index, EventLog.Name ?? string.Empty);
            index++;
          }
          insertEventtSql.Remove(insertEventtSql.Length - 1, 1);
          insertEventtSql.Append(sqlInsertSourceEnd);
          command.CommandText = insertEventtSql.ToString();
          this.TryExecuteNonQuery(command);
        }
      }
    }
    public IEnumerable<EventLogData> GetEventLogData()
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = sqlSelectAllEventLogData;
          using (var row = TryExecuteReader(dbcmd))
            while (row.Read())
            {
              EventLogData eventLogData = new EventLogData
              {
                PlayerId = Database.GetGuid(row, true, "PlayerID"),
                EventID = Database.GetGuid(row, true, "EventID"),
                Log = Database.GetInt(row, true, "Log"),
                Level = Database.GetInt(row, true, "Level"),
                Code = Database.GetInt(row, true, "Code"),
                Data = Database.GetString(row, true, "Data"),
                Exception = Database.GetString(row, true, "Exception"),
                LoggedUtc = Database.GetLong(row, true, "LoggedUtc")
              };
              yield return eventLogData;
            }
        }
      }
    }

    public IEnumerable<EventLogData> GetEventLogData(Guid playerID)
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = sqlSelectAllEventLogDataByPlayer;
          Database.AddParam(dbcmd, "@pid", playerID.ToString());
          using (var row = TryExecuteReader(dbcmd))
            while (row.Read())
            {
              EventLogData eventLogData = new EventLogData
              {
                PlayerId = playerID,
                EventID = Database.GetGuid(row, true, "EventID"),
                Log = Database.GetInt(row, true, "Log"),
                Level = Database.GetInt(row, true, "Level"),
                Code = Database.GetInt(row, true, "Code"),
                Data = Database.GetString(row, true, "Data"),
                Exception = Database.GetString(row, true, "Exception"),
                LoggedUtc = Database.GetLong(row, true, "LoggedUtc")
              };
              yield return eventLogData;
            }
        }
      }
    }

    public IEnumerable<EventLogData> GetPlayLogDataPage(Guid playerID, int fromLine, int numLines)
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = string.Format(SqlSelectPageEventLogDataByPlayer, fromLine, numLines);
          Database.AddParam(dbcmd, "@pid", playerID.ToString());
          using (var row = TryExecuteReader(dbcmd))
            while (row.Read())
            {
              EventLogData eventLogData = new EventLogData
              {
                PlayerId = playerID,
                EventID = Database.GetGuid(row, true, "EventID"),
                Log = Database.GetInt(row, true, "Log"),
                Level = Database.GetInt(row, true, "Level"),
                Code = Database.GetInt(row, true, "Code"),
                Data = Database.GetString(row, true, "Data"),
                Exception = Database.GetString(row, true, "Exception"),
                LoggedUtc = Database.GetLong(row, true, "LoggedUtc")
              };
              yield return eventLogData;
            }
        }
      }
    }

    public IEnumerable<EventLogData> GetEventLogData(Guid playerID, DateTime date)
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = SqlSelectEventLogDataByPlayerForDateRange;
          Database.AddParam(dbcmd, "@pid", playerID.ToString());
          Database.AddParam(dbcmd, "@dateFrom", DateTimeUtil.ToTimeT(date).ToString());
          Database.AddParam(dbcmd, "@dateTo", DateTimeUtil.ToTimeT(date.AddDays(1)).ToString());
          using (var row = TryExecuteReader(dbcmd))
            while (row.Read())
            {
              EventLogData eventLogData = new EventLogData
              {
                PlayerId = playerID,
                EventID = Database.GetGuid(row, true, "EventID"),
                Log = Database.GetInt(row, true, "Log"),
                Level = Database.GetInt(row, true, "Level"),
                Code = Database.GetInt(row, true, "Code"),
                Data = Database.GetString(row, true, "Data"),
                Exception = Database.GetString(row, true, "Exception"),
                LoggedUtc = Database.GetLong(row, true, "LoggedUtc")
              };
              yield return eventLogData;
            }
        }
      }
    }

    public IEnumerable<EventLogData> GetPlayLogDataRange(Guid playerID, DateTime dateFrom, DateTime dateTo)
    {
      lock (db.lockdb)
      {
        using (var dbcmd = dbconn.CreateCommand())
        {
          dbcmd.CommandText = SqlSelectEventLogDataByPlayerForDateRange;
          Database.AddParam(dbcmd, "@pid", playerID.ToString());
          Database.AddParam(dbcmd, "@dateFrom", DateTimeUtil.FromDateTime(dateFrom.Date).ToString());
          Database.AddParam(dbcmd, "@dateTo", DateTimeUtil.FromDateTime(dateTo.Date.AddDays(1)).ToString());
          using (var row = TryExecuteReader(dbcmd))
            while (row.Read())
            {
              EventLogData eventLogData = new EventLogData
              {
                PlayerId = playerID,
                EventID = Database.GetGuid(row, true, "EventID"),
                Log = Database.GetInt(row, true, "Log"),
                Level = Database.GetInt(row, true, "Level"),
                Code = Database.GetInt(row, true, "Code"),
                Data = Database.GetString(row, true, "Data"),
                Exception = Database.GetString(row, true, "Exception"),
                LoggedUtc = Database.GetLong(row, true, "LoggedUtc")
              };
              yield return eventLogData;
            }
        }
      }
    }

    public void DeleteOldEventLog(long uptoTime)
    {
      lock (db.lockdb)
      {
        using (IDbCommand command = dbconn.CreateCommand())
        {
          command.CommandText = sqlDeleteOldEventLog;
          Database.AddParam(command, "@loggedTooOld", uptoTime.ToString());
          this.TryExecuteNonQuery(command);
        }
      }
    }

    public long GetLastEventTime(Guid playerID)
    {
      lock (db.lockdb)
      {
        using (IDbCommand command = dbconn.CreateCommand())
        {
          command.CommandText = sqlGetLastEventTime;
          Database.AddParam(command, "@playerID", playerID.ToString());

          var result = this.TryExecuteScalar(command);
          return result is System.DBNull ? 0 : (long)result;
        }
      }
    }
  }
}
