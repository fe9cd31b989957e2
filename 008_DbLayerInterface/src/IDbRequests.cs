/*
 * Declares reads of requests, their players and schedules, either all at once or for one player or
 * request. It also has two UpdateReqStatus overloads, one with an explicit bool status.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO.Requests;

namespace DbLayer.Interface
{
    public interface IDbRequests
    {
        IEnumerable<RequestData> GetRequests();
        IEnumerable<RequestData> GetRequests(Guid playerID);
        IEnumerable<RequestDataPlayers> GetAutoRequests();
        IEnumerable<RequestPlayers> GetPlayers();
        IEnumerable<Guid> GetPlayers(Guid requestID);
        IEnumerable<RequestSchedule> GetSchedule();
        IEnumerable<RequestSchedule> GetSchedule(Guid requestID);

        void UpdateReqStatus(RequestData data, bool status);
        void UpdateReqStatus(RequestData data);
    }
}
