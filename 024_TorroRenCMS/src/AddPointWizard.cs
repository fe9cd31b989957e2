using System;
using System.Collections.Generic;
using DbLayer.DTO;
using Playlist.Data;
namespace TorroRen.CMS
{
	internal static class AddPointWizard
	{
		/// <summary>
		/// Months: AddMonths(120) puts the licence expiry ten years after today.
		/// </summary>
		private const int DefaultLicensePeriod = 120;

		public static Guid AddPlayer (string playerName, Guid pointId, Guid bundleId, Guid clientId, TimeSpan timeFrom, TimeSpan timeTo, string address)
		{
			Guid guid = Guid.NewGuid ();
			// The player row is inserted and named before the clientId check, so an empty clientId
			// throws after the row exists.
			AppCMS.Db.Players.InsertNewPlayer (guid, string.Empty, string.Empty, string.Empty);
			AppCMS.Db.Players.UpdatePlayerName (guid, playerName);
			if (clientId == Guid.Empty) {
				throw new ArgumentNullException ("clientId");
			}
			AppCMS.Db.Players.MovePlayer (guid, pointId, new Guid? (clientId));
			// Guid.Empty means no playlist is scheduled for this player.
			if (bundleId != Guid.Empty) {
				TorroRen.CMS.AddPointWizard.AddPlaylistToPlayer (guid, bundleId, timeFrom, timeTo);
			}
			AppCMS.Db.Players.UpdatePlayerAddress (guid, address, null, null, null, null, null, 0.0, 0.0);
			AppCMS.Db.Players.UpdatePlayerLicense (guid, null, null, Guid.NewGuid ().ToString (), DefaultLicensePeriod, Hyena.DateTimeUtil.ToTimeT (DateTime.Today), Hyena.DateTimeUtil.ToTimeT (DateTime.Today), Hyena.DateTimeUtil.ToTimeT (DateTime.Today.AddMonths (DefaultLicensePeriod)), true);
			return guid;
		}

		private static void AddPlaylistToPlayer (Guid playerId, Guid bundleId, TimeSpan timeFrom, TimeSpan timeTo)
		{
			// playlistManager is this same instance, so Add and SaveData act on one object.
			PlaylistExtManager playlistExtManager = new PlaylistExtManager (playerId);
			BundleTreeNode bundleTreeNode = AppCMS.Bm.GetBundleByID (bundleId);
			PlaylistExtManager playlistManager = playlistExtManager;
			TimesheetItem timesheetItem = new TimesheetItem ();
			timesheetItem.PlaylistID = Guid.NewGuid ();
			timesheetItem.PlayerID = playerId;
			timesheetItem.Name = bundleTreeNode.Name;
			timesheetItem.BundleID = bundleTreeNode.BundleID;
			timesheetItem.Duration = bundleTreeNode.Duration;
			timesheetItem.Start = Hyena.DateTimeUtil.ToTimeT (DateTime.Today);
			// The schedule runs three months from today, every day of the week, between the two
			// times.
			timesheetItem.End = Hyena.DateTimeUtil.ToTimeT (DateTime.Today.AddMonths (3));
			// Seconds since midnight, e.g. 08:30 gives 30600; checked makes an out-of-range value
			// throw OverflowException.
			timesheetItem.StartTimeS = checked ((int)timeFrom.TotalSeconds);
			timesheetItem.EndTimeS = checked ((int)timeTo.TotalSeconds);
			timesheetItem.Shuffle = bundleTreeNode.Shuffle;
			timesheetItem.Percent = 50;
			timesheetItem.Video = bundleTreeNode.Video;
			timesheetItem.WeekDays = (DaysOfTheWeek.Mon | DaysOfTheWeek.Tue | DaysOfTheWeek.Wed | DaysOfTheWeek.Thu | DaysOfTheWeek.Fri | DaysOfTheWeek.Sat | DaysOfTheWeek.Sun);
			timesheetItem.Reels = new List<TimesheetReelItem> ();
			playlistManager.Add (timesheetItem);
			playlistExtManager.SaveData ();
		}

		public static Guid AddPoint (Guid clientId, string pointName, IEnumerable<AddPlayerDialogModel> players)
		{
			Guid guid = Guid.NewGuid ();
			// Players are added one by one; if one throws, the point and the players added before
			// it remain.
			AppCMS.Db.PointsTree.Insert (guid, Guid.Empty, pointName, false);
			foreach (AddPlayerDialogModel current in players) {
				TorroRen.CMS.AddPointWizard.AddPlayer (current.Name, guid, current.PlaylistId, clientId, current.TimeFrom, current.TimeTo, current.Address);
			}
			return guid;
		}

		public static Guid CreateClientAndAddPoint (string name, string pointName, IEnumerable<AddPlayerDialogModel> players)
		{
			// The client is inserted only after the point and all its players succeed, so a
			// failure leaves no client row.
			Guid clientId = Guid.NewGuid ();
			Guid result;
			try {
				Guid guid = TorroRen.CMS.AddPointWizard.AddPoint (clientId, pointName, players);
				AppCMS.Cm.InsertClient (clientId, name, true);
				AppCMS.Cm.Update ();
				result = guid;
			} catch (ArgumentOutOfRangeException) {
				AppCMS.ReportError (new Exception ("Попытка создания узла с пустым ид. Пожалуйста, свяжитесь с разработчиками"), true);
				throw;
			} catch (Exception) {
				throw;
			}
			return result;
		}
	}
}
