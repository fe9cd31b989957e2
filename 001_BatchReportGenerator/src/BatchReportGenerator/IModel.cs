/*
 * Data contract for the report generator. It loads players into Players, holds the date range,
 * exposes the selected subset and fetches one player's played tracks for a period.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TrackInfoExCore;

namespace BatchReportGenerator
{
	public interface IModel
	{
		Task GetPlayers();
		Task<List<TrackInfoReportDecorator>> GetPlayedTracks(Guid playerId, DateTime dateFrom, DateTime dateTo);
		DateTime DateFrom{ get; set; }
		DateTime DateTo{ get; set; }
		List<PlayerInfoEx> Players{get;set;}
		IEnumerable<PlayerInfoEx> SelectedPlayers{get;}
	}
}
