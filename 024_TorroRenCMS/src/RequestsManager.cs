/*
 * Keeps an in-memory cache of requests loaded from AppCMS.Db, keyed by request ID and also indexed
 * by player ID. UpdateRequests rebuilds both indexes together, and both getters call it again once
 * the last successful load is more than ten minutes old. Each request's schedule, client and
 * player IDs are attached while the cache is built.
 */
namespace TorroRen.CMS
{
	using System;
	using System.Collections.Generic;
	using DbLayer.DTO;
	using System.Linq;
	using DbLayer.DTO.Requests;
	using NLog;

	public class RequestsManager
	{
		private Logger _logger = LogManager.GetCurrentClassLogger();

		private Dictionary<Guid, Request> _reqs = new Dictionary<Guid, Request> ();

		private readonly TimeSpan cacheTime = TimeSpan.FromMinutes(10);
		private DateTime _RequestsUpdatedTime;

		public RequestsManager ()
		{
			UpdateRequests ();
		}

		public void UpdateRequests()
		{
			try{
				_logger.Debug("Update requests");
				// Schedules and players are loaded once and grouped by request ID, so each request
				// finds its rows without another database query. A request with no rows gets an
				// empty list.
				var schedule = AppCMS.Db.Requests.GetSchedule().ToLookup(sched => sched.RequestID);
				_logger.Debug("Schedule loaded");
				var playersByRequest = AppCMS.Db.Requests.GetPlayers().ToLookup(player => player.RequestID);
				_logger.Debug("Player list loaded");
				var rqs = AppCMS.Db.Requests.GetRequests().Select (
						          req => new Request() {
							RequestID = req.RequestID,
							RequestTime = req.RequestTime,
							URI = req.URI,
							Remarks = req.Remarks,
							Name = req.Name,
							Status = req.Status,
							Schedule = schedule[req.RequestID].ToList(),
							Client = AppCMS.Cm.GetClientByID(req.ClientID),
							Players = playersByRequest[req.RequestID].Select(rp => rp.PlayerID).ToList()
						}
				          );

				_reqs.Clear();
				_logger.Debug("Fill requests list");
				foreach (var r in rqs
				         .Where (r => r.RequestID != Guid.Empty)) {
					_reqs.Add (r.RequestID, r);
				}

				// Flattens each request's player IDs into (player, request) pairs, so a request
				// shared by two players appears under both.
				this._reqsByPlayerID = _reqs.Values.Select(req => new {r = req, reqPlayers = req.Players})
					.SelectMany (a => a.reqPlayers, (a, pid) => new {PlayerID = pid, Request = a.r})
						.ToLookup(item => item.PlayerID, item => item.Request);

				// Set only after a successful load. After a DbException the old time stays, so the
				// next getter call retries the load.
				_RequestsUpdatedTime = DateTime.Now;
				_logger.Debug("Update requests done");
			}
			catch (System.Data.Common.DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}

		public IEnumerable<Request> GetRequests(Guid playerID)
		{
			if (DateTime.Now - _RequestsUpdatedTime > cacheTime)
				UpdateRequests();
			// A lookup returns an empty sequence for an unknown player instead of throwing.
			return _reqsByPlayerID [playerID];
		}

		public Request GetRequest(Guid requestID)
		{
			if (DateTime.Now - _RequestsUpdatedTime > cacheTime)
				UpdateRequests();
			// The dictionary indexer throws KeyNotFoundException for an unknown or skipped ID.
			return _reqs [requestID];
		}

		/// <summary>
		/// Starts as an empty lookup, so GetRequests returns nothing until a load has succeeded.
		/// </summary>
		private System.Linq.ILookup<Guid, Request> _reqsByPlayerID = Enumerable.Empty<Request>().ToLookup(r => r.RequestID);
	}
}
