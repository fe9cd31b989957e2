using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    /// <summary>
    /// Journal of user actions, counted and paged by time range and optionally by event source.
    /// </summary>
    public interface IDbUserEventLogs
    {
        long GetCountUserEventLogs(DateTime startDateTime, DateTime endDateTime);

        long GetCountUserEventLogs(int eventSourceId, DateTime startDateTime, DateTime endDateTime);

        IEnumerable<UserEventLog> GetUserEventLogs(int eventSourceId, DateTime startDateTime, DateTime endDateTime, int offset, int limit);

        IEnumerable<UserEventLog> GetUserEventLogs(DateTime startDateTime, DateTime endDateTime, int offset, int limit);

        void InsertUserEventLog(UserEventLog userEventLog);

        void DeleteUserEventLog(long id);
    }
}
