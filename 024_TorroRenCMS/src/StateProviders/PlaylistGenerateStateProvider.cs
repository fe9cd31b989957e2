/*
 * Builds a one-line playlist status text for a player and reports whether it needs attention. A
 * pending playlist task takes precedence over the last program update. A failed task is always a
 * problem, a waiting task becomes one after 10 minutes, and the updated or never-set texts are
 * never problems.
 */
namespace TorroRen.CMS.StateProviders {
	using System;

	public static class PlaylistGenerateStateProvider {
		#region Public methods

		public static string GetPlaylistState(Guid playerID, out bool isProblem) {
			if (playerID == Guid.Empty) throw new ArgumentException("playerID cannot be Guid.Empty");
			isProblem = false;

			var playlistTask = AppCMS.Db.Players.GetPlaylistTaskForPlayer(playerID);
			if (    playlistTask != null) {
				if (playlistTask.Error) {
					isProblem = true;
					return TEXT_PLAYLIST_TASK_ERROR + playlistTask.Time.ToString();
				}

				var now = DateTime.Now;
				var timePassed = now.Subtract(playlistTask.Time);
				// Example: a task queued 9 minutes ago is not a problem; at 10 minutes or more it
				// counts as one.
				isProblem = timePassed.TotalMinutes >= 10;
				return TEXT_PLAYLIST_UPDATE_PENDING + playlistTask.Time.ToString();
			}

			var programUpdated = AppCMS.Db.Players.GetProgramUpdateForPlayer(playerID);
			if (programUpdated != null) return TEXT_PLAYLIST_UPDATED + programUpdated.Time.ToString();

			return TEXT_PLAYLIST_NOT_SET;
		}

		public static string GetPlaylistState(Guid playerID) {
			bool tmp;
			return GetPlaylistState(playerID, out tmp);
		}
		#endregion

		#region Private constants

		private const string TEXT_PLAYLIST_NOT_SET = "Плейлист не устанавливался";
		private const string TEXT_PLAYLIST_UPDATED = "Плейлист обновлен: ";
		private const string TEXT_PLAYLIST_UPDATE_PENDING = "Задание на обновление плейлиста поставлено: ";
		private const string TEXT_PLAYLIST_TASK_ERROR = "Обновление не выполнено: ";
		#endregion
	}
}
