/*
 * Counts, pages, inserts and deletes rows of user_eventlogs over the connection inherited from
 * DbBase. The count and page queries use the same time window, optionally narrowed to one event
 * source. So a count taken first gives the total to page through with offset and limit. Rows
 * become UserEventLog objects through the Database.Get* helpers, with NULL columns mapped to their
 * defaults. Database builds an instance of this class for each logging decorator it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DbLayer.DTO;
using Common.Logging;
using System.Reflection;

namespace CMSMySQLLayer
{       
    public class DbUserEventLogs : DbBase, DbLayer.Interface.IDbUserEventLogs
    {
        // создание логов
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // SQL-запросы
        private const string SqlCountUserEventLogs = "SELECT COUNT(Id) AS Count FROM user_eventlogs WHERE (@startDateTime < CreatedTimeUtc) AND (CreatedTimeUtc < @endDateTime)";
        /// <summary>
        /// Both bounds of every window are strict: with start 10:00 and end 11:00, a row created at
        /// exactly 10:00 or 11:00 is neither counted nor listed.
        /// </summary>
        private const string SqlCountUserEventLogsByEventSourceId = "SELECT COUNT(Id) AS Count FROM user_eventlogs WHERE (EventSourceId=@eventSourceId) AND (@startDateTime < CreatedTimeUtc) AND (CreatedTimeUtc < @endDateTime)";
        /// <summary>
        /// {0} and {1} become MySQL LIMIT offset, count. Offset 20 with limit 10 gives the 21st to
        /// 30th rows by CreatedTimeUtc. Rows with equal times have no further sort key, so their
        /// order between pages is not fixed.
        /// </summary>
        private const string SqlSelectUserEventLogsByEventSourceId = "SELECT Id, UserAccountId, UserAccountLogin, ClientName, EventSourceId, Message, CreatedTimeUtc FROM user_eventlogs WHERE (EventSourceId=@eventSourceId) AND (@startDateTime < CreatedTimeUtc) AND (CreatedTimeUtc < @endDateTime) ORDER BY CreatedTimeUtc LIMIT {0}, {1}";
        private const string SqlSelectUserEventLogs = "SELECT Id, UserAccountId, UserAccountLogin, ClientName, EventSourceId, Message, CreatedTimeUtc FROM user_eventlogs WHERE (@startDateTime < CreatedTimeUtc) AND (CreatedTimeUtc < @endDateTime) ORDER BY CreatedTimeUtc LIMIT {0}, {1}";
        /// <summary>
        /// Id is left out of the column list, and CreatedTimeUtc is stored as the caller's value
        /// with no time zone conversion.
        /// </summary>
        private const string SqlInsertUserEventLog = "INSERT INTO user_eventlogs (UserAccountId, UserAccountLogin, ClientName, EventSourceId, Message, CreatedTimeUtc) VALUES (@userAccountId, @userAccountLogin, @clientName, @eventSourceId, @message, @createdTimeUtc)";
        private const string SqlDeleteUserEventLog = "DELETE FROM user_eventlogs WHERE Id=@id";

        public DbUserEventLogs(Database db)
            : base(db)
        {
        }

        /// <summary>
        /// Получение количества всех пользовательских событий
        /// </summary>
        public long GetCountUserEventLogs(DateTime startDateTime, DateTime endDateTime)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlCountUserEventLogs;
                Database.AddParam(dbcmd, "@startDateTime", startDateTime);
                Database.AddParam(dbcmd, "@endDateTime", endDateTime);

                using (IDataReader row = TryExecuteReader(dbcmd))
                {
                    // COUNT returns one row even over an empty range, giving 0 there. The fallback
                    // return below covers only a reader that yields no row.
                    if (row.Read())
                    {
                        return Database.GetLong(row, true, "Count");
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Получение количества пользовательских событий по идентификатору источника события
        /// </summary>
        public long GetCountUserEventLogs(int eventSourceId, DateTime startDateTime, DateTime endDateTime)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlCountUserEventLogsByEventSourceId;
                // The event source filter is ANDed with the same exclusive time window.
                Database.AddParam(dbcmd, "@eventSourceId", eventSourceId);
                Database.AddParam(dbcmd, "@startDateTime", startDateTime);
                Database.AddParam(dbcmd, "@endDateTime", endDateTime);

                using (IDataReader row = TryExecuteReader(dbcmd))
                {
                    if (row.Read())
                    {
                        return Database.GetLong(row, true, "Count");
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Получение списка пользовательских событий
        /// </summary>
        public IEnumerable<UserEventLog> GetUserEventLogs(int eventSourceId, DateTime startDateTime, DateTime endDateTime, int offset, int limit)
        {
            List<UserEventLog> list = new List<UserEventLog>();

            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                // offset and limit are integers formatted into the SQL text, e.g. offset 0 and
                // limit 50 yield LIMIT 0, 50, the first page of 50 rows.
                dbcmd.CommandText = string.Format(SqlSelectUserEventLogsByEventSourceId, offset, limit);
                Database.AddParam(dbcmd, "@eventSourceId", eventSourceId);
                Database.AddParam(dbcmd, "@startDateTime", startDateTime);
                Database.AddParam(dbcmd, "@endDateTime", endDateTime);

                using (IDataReader row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        // Columns are read by name. NULL login, client name or message become
                        // empty strings and a NULL UserAccountId becomes Guid.Empty.
                        // CreatedTimeUtc is labelled UTC without shifting its value, so a NULL
                        // time becomes DateTime.MinValue marked UTC.
                        UserEventLog userEventLog = new UserEventLog
                        {
                            Id = Database.GetLong(row, true, "Id"),
                            UserAccountId = Database.GetGuid(row, true, "UserAccountId"),
                            UserAccountLogin = Database.GetString(row, true, "UserAccountLogin"),
                            ClientName = Database.GetString(row, true, "ClientName"),
                            EventSourceId = Database.GetInt(row, true, "EventSourceId"),
                            Message = Database.GetString(row, true, "Message"),
                            CreatedTimeUtc = DateTime.SpecifyKind(Database.GetDateTime(row, true, "CreatedTimeUtc"), DateTimeKind.Utc)
                        };

                        list.Add(userEventLog);
                    }
                }
            }

            // The list is fully built before returning, so the reader and command are already
            // disposed when the caller enumerates it.
            return list;
        }
        
        /// <summary>
        /// Получение списка пользовательских событий
        /// </summary>
        public IEnumerable<UserEventLog> GetUserEventLogs(DateTime startDateTime, DateTime endDateTime, int offset, int limit)
        {
            List<UserEventLog> list = new List<UserEventLog>();

            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                // Same paging and ordering as the overload above, without the event source filter.
                dbcmd.CommandText = string.Format(SqlSelectUserEventLogs, offset, limit);
                Database.AddParam(dbcmd, "@startDateTime", startDateTime);
                Database.AddParam(dbcmd, "@endDateTime", endDateTime);

                using (IDataReader row = TryExecuteReader(dbcmd))
                {
                    while (row.Read())
                    {
                        // Same column mapping and NULL defaults as the filtered overload.
                        UserEventLog userEventLog = new UserEventLog
                        {
                            Id = Database.GetLong(row, true, "Id"),
                            UserAccountId = Database.GetGuid(row, true, "UserAccountId"),
                            UserAccountLogin = Database.GetString(row, true, "UserAccountLogin"),
                            ClientName = Database.GetString(row, true, "ClientName"),
                            EventSourceId = Database.GetInt(row, true, "EventSourceId"),
                            Message = Database.GetString(row, true, "Message"),
                            CreatedTimeUtc = DateTime.SpecifyKind(Database.GetDateTime(row, true, "CreatedTimeUtc"), DateTimeKind.Utc)
                        };

                        list.Add(userEventLog);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Добавление пользовательского события
        /// </summary>
        public void InsertUserEventLog(UserEventLog userEventLog)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlInsertUserEventLog;
                // Each value goes through AddParam, so its CLR type chooses the MySQL type; the
                // names match the placeholders in the INSERT text.
                Database.AddParam(dbcmd, "@userAccountId", userEventLog.UserAccountId);
                Database.AddParam(dbcmd, "@userAccountLogin", userEventLog.UserAccountLogin);
                Database.AddParam(dbcmd, "@clientName", userEventLog.ClientName);
                Database.AddParam(dbcmd, "@eventSourceId", userEventLog.EventSourceId);
                Database.AddParam(dbcmd, "@message", userEventLog.Message);
                Database.AddParam(dbcmd, "@createdTimeUtc", userEventLog.CreatedTimeUtc);

                TryExecuteNonQuery(dbcmd);
            }
        }

        /// <summary>
        /// Удаление события
        /// </summary>
        public void DeleteUserEventLog(long id)
        {
            using (IDbCommand dbcmd = dbconn.CreateCommand())
            {
                dbcmd.CommandText = SqlDeleteUserEventLog;
                // An id with no matching row deletes nothing.
                Database.AddParam(dbcmd, "@id", id);
                TryExecuteNonQuery(dbcmd);
            }
        }
    }
}
