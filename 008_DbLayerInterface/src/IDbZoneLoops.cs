/*
 * Declares ZoneLoop storage per player and zone: reads by player, bundle or id, inserts, updates,
 * deletes and copying loops between zones.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace DbLayer.Interface
{
    public interface IDbZoneLoops
    {
        IEnumerable<ZoneLoop> GetZoneLoops(Guid PlayerID);

        ZoneLoop GetZoneLoopByBundle(Guid bundleID);
        ZoneLoop GetZoneLoop(Guid loopID);
        
        void Insert(ZoneLoop loop);

        /// <summary>
        /// Takes an array here, while the spot and bundle batch inserts take IEnumerable.
        /// </summary>
        void BatchInsert(ZoneLoop[] loops);

        void UpdateZoneLoop(ZoneLoop loop);

        void DeleteForPlayer(Guid playerToDelete);

        void DeleteForZone(Guid zoneToDelete);

        void Delete(Guid loopToDelete);

        void CopyFromZone(Guid zoneDestination, Guid zoneSource);

        void DeleteLoopsNotBindedToReels(Guid playerID);
    }
}
