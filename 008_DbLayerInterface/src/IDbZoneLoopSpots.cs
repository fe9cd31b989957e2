/*
 * Declares ZoneLoopSpot storage: reads by player, loop or bundle, single and batch inserts, order
 * updates, and deletes by spot, loop or player.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbZoneLoopSpots
    {
        IEnumerable<ZoneLoopSpot> GetAllZoneLoopSpots(Guid playerID);
        IEnumerable<ZoneLoopSpot> GetZoneLoopSpots(Guid zoneLoopID);

        IEnumerable<ZoneLoopSpot> GetZoneLoopSpotsByBundle(Guid bundleID);

        void Insert(ZoneLoopSpot spot);
        void BatchInsert(IEnumerable<ZoneLoopSpot> spots);
        
        /// <summary>
        /// Takes the whole set of spots whose order changes in one call.
        /// </summary>
        void UpdateOrder(IEnumerable<ZoneLoopSpot> spotsToUpdate);
        
        void DeleteForPlayer(Guid playerToDelete);

        void DeleteLoop(Guid loopToDelete);

        void Delete(Guid spotToDelete);
    }
}
