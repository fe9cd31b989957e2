/*
 * Declares event log storage keyed by player. It covers inserting one or many EventLog entries,
 * inserting event sources, and reads of everything, per player, per day, per date range or per
 * page, plus pruning.
 */
using DbLayer.DTO;
using System;
using System.Collections.Generic;

namespace DbLayer.Interface
{
    public interface IDbEventLog
    {
        void Insert(Guid playerID, IEnumerable<EventLog> EventLogs);
        void Insert(Guid playerID, EventLog EventLog);
        void InsertSources(IEnumerable<EventSource> EventLogs);
        IEnumerable<EventLogData> GetEventLogData();
        IEnumerable<EventLogData> GetEventLogData(Guid playerID);
        IEnumerable<EventLogData> GetPlayLogDataPage(Guid playerID, int fromLine, int numLines);
        IEnumerable<EventLogData> GetEventLogData(Guid playerID, DateTime date);
        IEnumerable<EventLogData> GetPlayLogDataRange(Guid playerID, DateTime dateFrom, DateTime dateTo);
        /// <summary>
        /// The bound is a long, matching the long from GetLastEventTime, while the read queries
        /// take DateTime values.
        /// </summary>
        void DeleteOldEventLog(long uptoTime);
        long GetLastEventTime(Guid playerID);
    }
}
