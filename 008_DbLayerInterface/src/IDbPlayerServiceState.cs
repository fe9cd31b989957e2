/*
 * Lists the available service state ids and reads or sets one player's state.
 */
using System;
using System.Collections.Generic;

namespace DbLayer.Interface
{
    public interface IDbPlayerServiceState
    {
        IEnumerable<Int32> GetAvailablePlayerServiceStates();
        PlayerServiceState GetPlayerServiceState(Guid playerId);
        void SetPlayerServiceState(Guid playerId, Int32 serviceStateId);
    }
}
