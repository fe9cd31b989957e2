/*
 * Creates a point, fills it with newly registered players and can create the owning client in the
 * same call. CreateClientAndAddPoint calls AddPoint, which calls AddPlayer once per dialog model.
 * AddPlayer writes the player record in several updates and, when a bundle is chosen, gives the
 * player a timesheet entry through AddPlaylistToPlayer. The points and players are written before
 * the client record is inserted, so they carry a client id that is only stored at the end.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;
using Playlist.Data;
namespace TorroRen.CMS
{
	internal static class AddPointWizard
	{
		/// <summary>
		/// Serves both as the license period argument and as a count of months, so a new license
		/// ends 120 months (ten years) after today.
		/// </summary>
		private const int DefaultLicensePeriod = 120;

		public static Guid AddPlayer (string playerName, Guid pointId, Guid bundleId, Guid clientId, TimeSpan timeFrom, TimeSpan timeTo, string address)
		{
			Guid playerId = Guid.NewGuid ();
			AppCMS.Db.Players.InsertNewPlayer (playerId, string.Empty, string.Empty, string.Empty);
			AppCMS.Db.Players.UpdatePlayerName (playerId, playerName);
			// This check runs only after the player has been inserted and named.
			if (clientId == Guid.Empty) {
				throw new ArgumentNullException ("clientId");
			}
			AppCMS.Db.Players.MovePlayer (playerId, pointId, clientId);
			// With an empty bundle id the player gets no timesheet entry.
			if (bundleId != Guid.Empty) {
				AddPlaylistToPlayer (playerId, bundleId, timeFrom, timeTo);
			}
			AppCMS.Db.Players.UpdatePlayerAddress (playerId, address, null, null, null, null, null, 0.0, 0.0);
			// A fresh Guid string is the license value; the two start stamps are today and the end
			// stamp is today plus DefaultLicensePeriod months.
			AppCMS.Db.Players.UpdatePlayerLicense (playerId, null, null, Guid.NewGuid ().ToString (), DefaultLicensePeriod, Hyena.DateTimeUtil.ToTimeT (DateTime.Today), Hyena.DateTimeUtil.ToTimeT (DateTime.Today), Hyena.DateTimeUtil.ToTimeT (DateTime.Today.AddMonths (DefaultLicensePeriod)), true);
			return playerId;
		}

		private static void AddPlaylistToPlayer (Guid playerId, Guid bundleId, TimeSpan timeFrom, TimeSpan timeTo)
		{
			PlaylistExtManager playlistExtManager = new PlaylistExtManager (playerId);
			BundleTreeNode bundleTreeNode = AppCMS.Bm.GetBundleByID (bundleId);
			TimesheetItem timesheetItem = new TimesheetItem ();
			timesheetItem.PlaylistID = Guid.NewGuid ();
			timesheetItem.PlayerID = playerId;
			timesheetItem.Name = bundleTreeNode.Name;
			timesheetItem.BundleID = bundleTreeNode.BundleID;
			timesheetItem.Duration = bundleTreeNode.Duration;
			timesheetItem.Start = Hyena.DateTimeUtil.ToTimeT (DateTime.Today);
			// The entry is valid from today for three months, on every day of the week, at 50
			// percent, with an empty reel list.
			timesheetItem.End = Hyena.DateTimeUtil.ToTimeT (DateTime.Today.AddMonths (3));
			// Daily window as seconds since midnight, e.g. 09:30 gives 34200; the checked cast
			// throws OverflowException for spans beyond int range.
			timesheetItem.StartTimeS = checked ((int)timeFrom.TotalSeconds);
			timesheetItem.EndTimeS = checked ((int)timeTo.TotalSeconds);
			timesheetItem.Shuffle = bundleTreeNode.Shuffle;
			timesheetItem.Percent = 50;
			timesheetItem.Video = bundleTreeNode.Video;
			timesheetItem.WeekDays = (DaysOfTheWeek.Mon | DaysOfTheWeek.Tue | DaysOfTheWeek.Wed | DaysOfTheWeek.Thu | DaysOfTheWeek.Fri | DaysOfTheWeek.Sat | DaysOfTheWeek.Sun);
			timesheetItem.Reels = new List<TimesheetReelItem> ();
			playlistExtManager.Add (timesheetItem);
			playlistExtManager.SaveData ();
		}

		public static Guid AddPoint (Guid clientId, string pointName, IEnumerable<AddPlayerDialogModel> players)
		{
			Guid pointId = Guid.NewGuid ();
			AppCMS.Db.PointsTree.Insert (pointId, Guid.Empty, pointName, false);
			// An empty sequence still leaves the point created, with no players.
			foreach (AddPlayerDialogModel player in players) {
				AddPlayer (player.Name, pointId, player.PlaylistId, clientId, player.TimeFrom, player.TimeTo, player.Address);
			}
			return pointId;
		}

		public static Guid CreateClientAndAddPoint (string name, string pointName, IEnumerable<AddPlayerDialogModel> players)
		{
			Guid clientId = Guid.NewGuid ();
			try {
				Guid pointId = AddPoint (clientId, pointName, players);
				AppCMS.Cm.InsertClient (clientId, name, true);
				AppCMS.Cm.Update ();
				return pointId;
			} catch (ArgumentOutOfRangeException) {
				AppCMS.ReportError (new Exception ("Попытка создания узла с пустым ид. Пожалуйста, свяжитесь с разработчиками"), true);
				throw;
			}
		}
	}
}
