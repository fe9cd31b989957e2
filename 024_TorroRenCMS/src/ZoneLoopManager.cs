/*
 * Keeps an in-memory copy of one player's zone loops and their spots, and writes it back to the
 * database. LoadPlaylists remembers the player, reads the loops belonging to the zones with Z 0
 * and Z 1, and then each loop's spots. UpdatePlaylists replaces the cache with a single loop and
 * rewrites both zones in one transaction. It uses the player id stored by the last LoadPlaylists,
 * so LoadPlaylists must run first.
 */
namespace TorroRen.CMS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DbLayer.DTOExtensions;
    using Gtk;

    public class ZoneLoopManager
    {
        class LoopInfo
        {
            public TorroRen.Common.ZoneLoop Loop;

            public List<TorroRen.Common.ZoneLoopSpot> Spots;
        };

        private Guid _PlayerID;
        private readonly NLog.Logger _logger=NLog.LogManager.GetCurrentClassLogger();
        private List<LoopInfo> _Loops = new List<LoopInfo>();

        public ZoneLoopManager()
        {
        }

        public IEnumerable<TorroRen.Common.ZoneLoop> GetLoops()
        {
            return _Loops.Select( l => l.Loop);
        }

        public IEnumerable<TorroRen.Common.ZoneLoopSpot> GetSpots(Guid zoneloopID)
        {
            return _Loops.Find((LoopInfo l) => l.Loop.ZoneLoopID == zoneloopID).Spots;
        }

        public void LoadPlaylists(Guid playerID)
        {
            _PlayerID = playerID;
            // The cache is emptied before reading; if a query fails, the error is only logged and
            // whatever loops were read so far stay cached.
            _Loops = new List<LoopInfo>();
            try
            {
                var zones = AppCMS.Db.Players.GetZones(playerID);
                // First throws when the player has no zone with Z 0 or Z 1; the catch below treats
                // that like any other read failure.
                var bigZone = zones.First(z => z.Z == 0);
                var smallZone = zones.First(z => z.Z == 1);

                foreach (var loop in AppCMS.Db.ZoneLoops.GetZoneLoops(playerID))
                {
                    if (loop.ZoneID == bigZone.ZoneID || loop.ZoneID == smallZone.ZoneID)
                        _Loops.Add(new LoopInfo
                        {
                            Loop = DbLayer.DTOExtensions.DTOExtensions.ToDTO(loop),
                            Spots = new List<TorroRen.Common.ZoneLoopSpot>()
                        });
                }
                foreach (var l in _Loops)
                {
                    l.Spots.AddRange(AppCMS.Db.ZoneLoopSpots.GetZoneLoopSpots(l.Loop.ZoneLoopID).Select(lo => lo.FromDTO()));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Невозможно получить данные", ex);
            }
        }

        public void UpdatePlaylists(TorroRen.Common.ZoneLoop loop, IEnumerable<TorroRen.Common.ZoneLoopSpot> spots)
        {
            // Any previously loaded loops are dropped; afterwards the cache holds only the given
            // loop and a copy of its spots.
            _Loops = new List<LoopInfo>();
            LoopInfo info;
            _Loops.Add(info = new LoopInfo { Loop = loop });
            info.Spots = new List<TorroRen.Common.ZoneLoopSpot>(spots);

            try
            {
                UpdateDatabase();
            }
            catch (System.Data.Common.DbException ex)
            {
                AppCMS.ReportError(ex);
            }
        }

        private void UpdateDatabase()
        {
            // Inside Db.Transaction, every loop of both zones is deleted and the cached loops and
            // spots are inserted again, so the two zones end up holding exactly what the cache
            // holds.
            AppCMS.Db.Transaction("Update database", () =>
            {
                var zones = AppCMS.Db.Players.GetZones(_PlayerID);
                AppCMS.Db.ZoneLoops.DeleteForZone(zones.First(z => z.Z == 0).ZoneID);
                AppCMS.Db.ZoneLoops.DeleteForZone(zones.First(z => z.Z == 1).ZoneID);

                _Loops.ForEach(loop =>
                {
                    AppCMS.Db.ZoneLoops.Insert(loop.Loop.ToDTO());
                    loop.Spots.ForEach(spot =>
                    {
                        AppCMS.Db.ZoneLoopSpots.Insert(spot.ToDTO());
                    });
                });
            });
        }
    }
}
