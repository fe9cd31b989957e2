/*
 * Keeps the report period and the player list with its per-player selection flags, and loads the
 * data the presenter needs. It fetches players from the database only when none were given to the
 * constructor. For one player it returns the tracks played in a period, each with its play count,
 * looking the tracks up in MediaBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.Logging;
using DbLayer;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using DbLayer.Interface;
using Hyena;
using MediaBase.Core;
using MediaBase.Core.Entities;
using OpenXml.TemplateGenerators;
using QSWidgetLib;
using TrackInfoExCore;

namespace BatchReportGenerator
{
    public class Model : IModel
    {
        private readonly IDatabase _db;
        private readonly MediaBaseClient _mb;
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public List<PlayerInfoEx> Players { get; set; }

        public IEnumerable<PlayerInfoEx> SelectedPlayers
        {
            // Builds a new list on each read, so it is a snapshot of the players checked at that
            // moment.
            get { return Players.Where(x => x.Checked).ToList(); }
        }

        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A null player list gives an empty list. In that case GetPlayers later loads the players
        /// from the database.
        /// </summary>
        public Model(IDatabase db, MediaBaseClient mb, IEnumerable<PlayerInfo> players)
        {
            _db = db;
            _mb = mb;
            // Every supplied player starts with all three selection flags off.
            if (players != null)
            {
                Players = players.Select(x => new PlayerInfoEx(x)
                {
                    Checked = false,
                    RaoSelected = false,
                    VoisKimSelected = false
                }).ToList();
            }
            else
            {
                Players = new List<PlayerInfoEx>();
            }
        }

        public async Task GetPlayers()
        {
            try
            {
                // A non-empty list means the constructor was given players, so the database is not
                // read. Otherwise only players whose State is 1 are kept.
                if (Players.Count > 0)
                    return;

                Players = await Task.Run(() => _db.Players.GetAllPlayers()
                    .Where(player => player.State == 1).Select(x => new PlayerInfoEx(x)
                    {
                        Checked = false,
                        RaoSelected = false,
                        VoisKimSelected = false
                    }).ToList()).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                // The error is logged here and then rethrown unchanged, so Initialize in the
                // presenter fails with it.
                _logger.Error(ex);
                throw;
            }
        }
        
        public async Task<List<TrackInfoReportDecorator>> GetPlayedTracks(Guid playerId, DateTime dateFrom, DateTime dateTo)
        {
            // dateTo is the last day of the period: its plays up to 23:59:59 are included.
            var playLogData = await Task.Run(() => _db.PlayLogs.GetPlayLogData(playerId, DateTimeUtil.ToTimeT(dateFrom), DateTimeUtil.ToTimeT(dateTo.Date.AddDays(1).AddSeconds(-1))))
                .ConfigureAwait(continueOnCapturedContext: false);
            // Plays are counted per Urn. For example, a log with Urn A three times and Urn B once
            // gives {A: 3, B: 1}.
            var playedTracksDictionary = playLogData.GroupBy(x => x.Urn).ToDictionary(x => x.Key, x => x.Count());
            var tracks = new List<TrackInfo>();
            // MediaBase is queried only when the period has plays.
            if (playedTracksDictionary.Any())
            {
                // Tracks whose Genre is "Ролик" are dropped here.
                tracks = _mb.GetTracks(playedTracksDictionary.Select(x => x.Key).ToArray()).Where(x => x.Genre != "Ролик").ToList();
            }
            // Urns with no matching track, either because MediaBase didn't return it or because it
            // was filtered out, become null and are removed. In the example above, if B is
            // filtered out, only A remains with Count 3.
            return playedTracksDictionary.Select(x =>
            {
                var track = tracks.FirstOrDefault(t => t.Id == x.Key);
                if (track == null)
                    return null;
                return new TrackInfoReportDecorator(track, x.Value);
            }).Where(x => x != null).ToList();
        }
    }
}
