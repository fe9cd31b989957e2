/*
 * Keeps an in-memory list of clients that mirrors the database, and writes client edits back
 * through AppCMS.Db. The constructor loads the list. Insert, delete and group save then call
 * Update, which reloads the whole list and raises UpdateClientsEvent so listeners can redraw;
 * UpdateClient writes without reloading. DbException is handed to AppCMS.ReportError instead of
 * propagating. Group lookups walk the points tree, first down from the group and then up through
 * its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DbLayer.DTO.Players;
using NLog;
using System.ComponentModel;
using DbLayer.DTO;

namespace TorroRen.CMS
{
	public class ClientsManager
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Clients returns this same list object, not a copy, so its contents change whenever a
		/// reload runs.
		/// </summary>
		private List<ClientTreeNode> _clients = new List<ClientTreeNode>();
		public IEnumerable<ClientTreeNode> Clients {
			get { return _clients; }
		}

		public event UpdateEventHandler UpdateClientsEvent;

		public ClientsManager()
		{
			// Only loads here, without raising UpdateClientsEvent, because no handler can be
			// attached while the constructor runs.
			UpdateClients();
		}

		public void Update()
		{
			try {
				_logger.Debug("Update");
				// UpdateClients catches its own DbException, so the event below is still raised
				// after a failed reload.
				UpdateClients();
				if (UpdateClientsEvent != null) {
					UpdateClientsEvent();
				}
				_logger.Debug("Updated done");
			} catch (DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}

		// Reload all clients
		private void UpdateClients()
		{
            try {
                _logger.Info("Обновление клиентов...");
                _logger.Debug("UpdateClients");
                // The list is emptied before loading, so a load that throws part-way leaves only
                // the clients read up to that point.
                _clients.RemoveAll(c => true);
                LoadClients();
                _logger.Info("Обновление клиентов завершено");
                _logger.Debug("UpdateClients done");
            } catch (DbException ex) {
                AppCMS.ReportError(ex, false);
            }
		}

		protected virtual void LoadClients()
		{
			// Client rows are materialised first, then one player-count query runs per client to
			// fill PlayersCount.
			var clientdatas = AppCMS.Db.Clients.GetClients().ToArray();
			foreach (var client in clientdatas) {
				_logger.Debug("Loading client {0} [ID:{1}]", client.DisplayName, client.ClientID);
				var playerCount = AppCMS.Db.Players.CountPlayersByClientId(client.ClientID);
				var item = new ClientTreeNode(client.ClientID, client.DisplayName, client.Disabled, client.ReelAutoconfirm, playerCount);
				_clients.Add(item);
			}
		}

		public void UpdateClient(Guid clientID, string displayName, bool disabled = false, bool reelAutoconfirm = false)
		{
			try {
				AppCMS.Db.Clients.UpdateClient(clientID, displayName, disabled, reelAutoconfirm);
			} catch (DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}

		public void SaveChangesForUserGroup(List<Guid> points, Guid clientid, string displayName)
		{
			try {
				// Players are reassigned one point at a time, then the client is renamed. A
				// DbException part-way keeps the points already handled and skips the rename and
				// the reload.
				points.ForEach(pointid =>{ AppCMS.Db.Players.UpdateClientIdByPointId(clientid, pointid); });
				AppCMS.Db.Clients.UpdateClient(clientid, displayName);
				Update();
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		public void InsertClient(Guid clientID, string displayName, bool reelAutoconfirm = false)
		{
			try {
				AppCMS.Db.Clients.Insert(clientID, displayName, reelAutoconfirm);
				Update();
			} catch (DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}
			
		public void DeleteClient(Guid clientID)
		{
			try {
				// The delete runs inside AppCMS.Db.Transaction, and the list is reloaded only if
				// that call returns without a DbException.
				AppCMS.Db.Transaction ("delete client", () => {
					AppCMS.Db.Clients.DeleteClient(clientID);
				});
				Update();
			} catch (DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}

		public ClientTreeNode GetClientByID(Guid clientId)
		{
			// First throws InvalidOperationException when no loaded client has this ID.
			return _clients.First(b => b.ClientID == clientId);
		}

		public int CountPlayersByClientId(Guid clientId)
		{
			// Asks the database each time, rather than reading the PlayersCount cached at the last
			// reload.
			return AppCMS.Db.Players.CountPlayersByClientId(clientId);
		}

		public ClientTreeNode GetClientByGroupID(Guid groupID)
		{
			// Ancestors are tried only when the group's own subtree has no players. Null is
			// returned when neither search finds a client, or when the found ID is not in the
			// loaded list.
			var groupClientID = FindClientIdInDescendants(groupID);
			if (groupClientID == Guid.Empty)
				groupClientID = FindClientIdInAncestors(groupID);
			if (groupClientID != Guid.Empty)
				return _clients.FirstOrDefault(client => (client.ClientID == groupClientID));

			return null;
		}

		public IEnumerable<UserAccount> GetUserAccountsByHomeFolderId(Guid homeFolderId, Guid clientId)
		{
			return AppCMS.Db.Clients.GetUserAccountsByHomeFolderIdAndClientId(homeFolderId, clientId).ToArray();
		}

		/// <summary>
		/// Recurses until GetParentId returns Guid.Empty.
		/// </summary>
		private static Guid FindClientIdInAncestors(Guid groupId)
		{
			// Each ancestor's whole subtree is searched. For example, if group G has no players
			// but its parent P has a subgroup S holding a player, the call for P searches P's
			// subtree, including G again, and returns S's player's client.
			var clientId = FindClientIdInDescendants(groupId);
			if (clientId != Guid.Empty)
				return clientId;
			var parentId = AppCMS.Db.PointsTree.GetParentId(groupId);
			if (parentId == Guid.Empty)
				return Guid.Empty;
			return FindClientIdInAncestors(parentId);
		}

		/// <summary>
		/// Depth-first search: it returns the client of the first player found, trying direct
		/// children before deeper subgroups, and returns Guid.Empty when the subtree has no
		/// players. Of the root group (Guid.Empty, its own parent) only its own players count.
		/// </summary>
		private static Guid FindClientIdInDescendants(Guid groupId)
		{
			var player = AppCMS.Db.Players.GetChildrenPlayers(groupId).FirstOrDefault();
			if (player != null)
				return player.ClientID;
			if (groupId == Guid.Empty)
				return Guid.Empty;
			var points = AppCMS.Db.PointsTree.GetChildren(groupId).ToList();
			foreach (var point in points) {
				var id = FindClientIdInDescendants(point);
				if (id != Guid.Empty)
					return id;
			}
			return Guid.Empty;
		}
	}
}
