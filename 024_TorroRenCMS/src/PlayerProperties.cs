/*
 * Connects a Gtk panel of per-player settings to the player records reached through
 * AppCMS.Db.Players. Assigning ActivePlayerId stores the id in _playerId and reloads three groups
 * into the widgets: the report flag, the traffic limits, and the zone volumes, fades, video size
 * and default duration. The Update methods read widget values, write them back, and log each
 * change twice: in Russian at Info and in English at Debug. The save toolbar action runs all six
 * updates in sequence, and the undo action rereads the three groups. The two Apply buttons write
 * only the traffic limits or only the default duration. A DbException from any database call is
 * passed to AppCMS.ReportError instead of propagating.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using Gtk;
using NLog;
using TorroRen.Common;

namespace TorroRen.CMS
{
	[System.ComponentModel.ToolboxItem(true)]
	public partial class PlayerProperties : Gtk.Bin
	{
		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Id of the player being edited. Guid.Empty, its starting value, means no player is
		/// selected. The methods that test it then leave both the widgets and the database
		/// untouched.
		/// </summary>
		private Guid _playerId = Guid.Empty;

		public PlayerProperties()
		{
			Build();
			// This runs while _playerId is still Guid.Empty, so each of the three reads returns at
			// once and the widgets keep the defaults set in Build. Real data appears only after
			// ActivePlayerId is assigned.
			ReadReport();
			ReadLimits();
			ReadPlayerData();
		}

		public Guid ActivePlayerId
		{
			get { return _playerId; }
			set
			{
				// The id is stored before the reads because each of them reads _playerId. The
				// reload happens on every assignment, even of the same id, so any unsaved edits in
				// the panel are replaced by the stored values.
				_playerId = value;
				ReadReport();
				ReadLimits();
				ReadPlayerData();
			}
		}

		protected virtual void UpdateVolume()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					// The argument order is audio, reels, video, video reels. Each slider value is
					// cast to int, which truncates toward zero.
					AppCMS.Db.Players.UpdatePlayerVolume(_playerId, (int)BgVolumeScale.Value, (int)ReelVolumeScale.Value, (int)BgVideoVolumeScale.Value, (int)VideoReelVolumeScale.Value);
					string info = String.Format("Для плеера {0} изменилась громкость: Аудио {1} Видео {2} Ролики {3}",
					                            ActivePlayerId, (int)BgVolumeScale.Value, (int)ReelVolumeScale.Value, (int)BgVideoVolumeScale.Value);
					_logger.Info(info);
					_logger.Debug("For player {0} changed volume level: Audio {1} Video {2} Reels {3}",
					              ActivePlayerId, (int)BgVolumeScale.Value, (int)ReelVolumeScale.Value, (int)BgVideoVolumeScale.Value);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		protected virtual void ReadVolume()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					int bgVolume, bgVideoVolume, reelVolume, reelVideoVolume;
					// The out order here also puts reels before background video, the same order
					// UpdatePlayerVolume takes its arguments in.
					AppCMS.Db.Players.GetPlayerVolume(_playerId, out bgVolume, out reelVolume, out bgVideoVolume, out reelVideoVolume);
					BgVolumeScale.Value = bgVolume;
					ReelVolumeScale.Value = reelVolume;
					BgVideoVolumeScale.Value = bgVideoVolume;
					VideoReelVolumeScale.Value = reelVideoVolume;
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		/// <summary>
		/// Zones are found by their Z code: 0, 1, 100 and 101. A missing zone shows 0 on its
		/// slider, and a missing video zone leaves the resolution boxes at "0".
		/// </summary>
		protected virtual void ReadPlayerData()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					// ToArray runs the query once, so the four lookups and the Min below all work
					// on the same snapshot of zones. If two zones share a Z code, FirstOrDefault
					// uses the first one returned.
					var zd = AppCMS.Db.Players.GetZones(_playerId).ToArray();
					var bg = zd.FirstOrDefault(z => z.Z == 0);
					var bgVideo = zd.FirstOrDefault(z => z.Z == 1);
					var reel = zd.FirstOrDefault(z => z.Z == 100);
					var reelVideo = zd.FirstOrDefault(z => z.Z == 101);
					// Values are assigned straight to the sliders, whose ranges are set in Build.
					// For example, a stored volume of 120 shows as 100 on a 0 to 100 slider.
					BgVolumeScale.Value = bg != null ? bg.Volume : 0;
					ReelVolumeScale.Value = reel != null ? reel.Volume : 0;
					BgVideoVolumeScale.Value = bgVideo != null ? bgVideo.Volume : 0;
					VideoReelVolumeScale.Value = reelVideo != null ? reelVideo.Volume : 0;
					// Fades come only from zones 0 and 1. FadeCross fills the crossfade sliders
					// and BgFadeOut fills the reel-fade sliders. UpdateFade writes those same
					// fields from the same sliders, so a save followed by a read gives back the
					// saved values.
					CrossfadeScale.Value = bg != null ? bg.Fade.FadeCross : 0;
					VideoFadeScale.Value = bgVideo != null ? bgVideo.Fade.FadeCross : 0;
					ReelsFadeScale.Value = bg != null ? bg.Fade.BgFadeOut : 0;
					VideoReelFadeScale.Value = bgVideo != null ? bgVideo.Fade.BgFadeOut : 0;
					WidthCombo.Entry.Text = bgVideo != null ? bgVideo.Width.ToString() : "0";
					HeightCombo.Entry.Text = bgVideo != null ? bgVideo.Height.ToString() : "0";
					// Without DefaultIfEmpty, Min would throw on an empty sequence of values; with
					// it, an empty zone list yields the element type's default instead. Example:
					// zone durations 10, 15 and 8 show 8 on the slider.
					DefaultDurationScale.Value = zd.Where(z => z != null).Select(z => z.DefaultDurationS).DefaultIfEmpty().Min();
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		protected virtual void UpdateDefaultDurationS()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					AppCMS.Db.Players.UpdatePlayerDefaultDuration(_playerId, (int)DefaultDurationScale.Value);
					_logger.Info("Для плеера {0} изменился шаг программы по умолчанию : {1} с", _playerId, (int)DefaultDurationScale.Value);
					_logger.Debug("For player {0} changed default duration: {1} s", _playerId, (int)DefaultDurationScale.Value);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		protected virtual void UpdateFade()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					// One crossfade slider drives FadeIn, FadeOut and FadeCross alike, and one
					// reel slider drives both BgFadeIn and BgFadeOut. For example, crossfade 5 and
					// reels 3 save FadeIn=FadeOut=FadeCross=5 and BgFadeIn=BgFadeOut=3.
					var f = new FadeParams {
						FadeIn = (int)CrossfadeScale.Value,
						FadeOut = (int)CrossfadeScale.Value,
						FadeCross = (int)CrossfadeScale.Value,
						BgFadeIn = (int)ReelsFadeScale.Value,
						BgFadeOut = (int)ReelsFadeScale.Value
					};
					// The audio fade is written before the video fade. If this call throws,
					// control jumps to the catch, so the video fade and the log lines are skipped.
					AppCMS.Db.Players.UpdatePlayerFade(_playerId, f);
					var vf = new FadeParams {
						FadeIn = (int)VideoFadeScale.Value,
						FadeOut = (int)VideoFadeScale.Value,
						FadeCross = (int)VideoFadeScale.Value,
						BgFadeIn = (int)VideoReelFadeScale.Value,
						BgFadeOut = (int)VideoReelFadeScale.Value
					};
					AppCMS.Db.Players.UpdatePlayerVideoFade(_playerId, vf);
					string info = String.Format("Для плеера {0} изменились настройки затухания: Crossfade {1} Ролики {2}",
					                            ActivePlayerId, (int)CrossfadeScale.Value, (int)ReelsFadeScale.Value);
					_logger.Info(info);
					_logger.Debug("For player {0} changed crossfade level: Crossfade {1} Reels {2}",
					              ActivePlayerId, (int)CrossfadeScale.Value, (int)ReelsFadeScale.Value);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		private void ReadReport()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					PlayerInfo p = AppCMS.Db.Players.GetPlayerAttributes(_playerId);
					ReportDisableCheck.Active = p.ReportDisabled;
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		protected virtual void UpdateMetrics()
		{
			if (_playerId != Guid.Empty)
			{
				int width;
				// Int32.TryParse leaves 0 when the entry is not a whole number, so unparsable text
				// is saved as a size of 0. Leading and trailing white space, such as a carriage
				// return, is accepted. The parse cannot throw, so it sits outside the try.
				Int32.TryParse(WidthCombo.Entry.Text, out width);
				int height;
				Int32.TryParse(HeightCombo.Entry.Text, out height);
				try
				{
					AppCMS.Db.Players.UpdatePlayerMetrics(_playerId, width, height);
					string info = String.Format("Для плеера {0} изменились настройки видео: Ширина {1} Высота {2}",
					                            ActivePlayerId, width, height);
					_logger.Info(info);
					_logger.Debug("For player {0} changed video settings: Width {1} Heifht {2}",
					              ActivePlayerId, width, height);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		void UpdateReportDisabled()
		{
			try
			{
				// Writes the check box state as it is now. The previous value in the log is simply
				// its negation.
				AppCMS.Db.Players.UpdateReportDisabled(_playerId, ReportDisableCheck.Active);
				string info = String.Format("Для плеера {0} изменились отключение рассылки предупреждений: {1} (было {2})",
				                            ActivePlayerId, ReportDisableCheck.Active, !ReportDisableCheck.Active);
				_logger.Info(info);
				_logger.Debug("For player {0} changed alarm report from {2} to {1}",
				              ActivePlayerId, ReportDisableCheck.Active, !ReportDisableCheck.Active);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		protected void OnWidthComboChanged(object sender, EventArgs e)
		{
		}

		protected void OnWidthComboEditingDone(object sender, EventArgs e)
		{
		}

		protected void OnHeightComboChanged(object sender, EventArgs e)
		{
		}

		protected void OnHeightComboEditingDone(object sender, EventArgs e)
		{
		}

		protected void OnReportDisableCheckToggled(object sender, EventArgs e)
		{
		}

		private void OnEnableTrafficCheckToggled(object sender, EventArgs e)
		{
			// Greys out the days, time window and volume rows while limits are off. The fields
			// keep their text and ParseLimits still saves them.
			TrafficTable.Sensitive = EnableTrafficCheck.Active;
		}

		private void FillLimits(PlayerLimits limits)
		{
			EnableTrafficCheck.Active = limits.LimitsEnabled;
			// Times and limits are shown in their default ToString form, which ParseLimits parses
			// back unchanged.
			TrafficTimeFromEntry.Text = limits.TimeFrom.ToString();
			TrafficTimeToEntry.Text = limits.TimeTo.ToString();
			TrafficDayEntry.Text = limits.DayLimit.ToString();
			TrafficWeekEntry.Text = limits.WeekLimit.ToString();
			TrafficMonthEntry.Text = limits.MonthLimit.ToString();
			MoCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Monday);
			TuCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Tuesday);
			WeCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Wednesday);
			ThCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Thursday);
			FrCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Friday);
			SaCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Saturday);
			SuCheck.Active = limits.DaysOfWeekMask.Checked(DayOfWeek.Sunday);

			// Setting Active fires Toggled only when the state actually changes, so this line
			// keeps the table's sensitivity in step even when no event fired.
			TrafficTable.Sensitive = EnableTrafficCheck.Active;
		}

		private PlayerLimits ParseLimits()
		{
			var l = new PlayerLimits { LimitsEnabled = EnableTrafficCheck.Active };
			// A failed TimeSpan.TryParse leaves TimeSpan.Zero. The two clamps then keep the start
			// at 00:00 or later and cap the end at exactly one day.
			TimeSpan.TryParse(TrafficTimeFromEntry.Text, out l.TimeFrom);
			if (l.TimeFrom < TimeSpan.Zero)
				l.TimeFrom = TimeSpan.Zero;
			TimeSpan.TryParse(TrafficTimeToEntry.Text, out l.TimeTo);
			if (l.TimeTo > TimeSpan.FromDays(1))
				l.TimeTo = TimeSpan.FromDays(1);
			// Any limit that is not a valid long becomes 0.
			long.TryParse(TrafficDayEntry.Text, out l.DayLimit);
			long.TryParse(TrafficWeekEntry.Text, out l.WeekLimit);
			long.TryParse(TrafficMonthEntry.Text, out l.MonthLimit);
			// Bits run from Monday=1 up to Sunday=64. For example, Monday, Wednesday and Friday
			// give 1|4|16 = 21, and all seven days give 127.
			l.DaysOfWeekMask = (MoCheck.Active ? 1 : 0) |
				(TuCheck.Active ? 2 : 0) |
				(WeCheck.Active ? 4 : 0) |
				(ThCheck.Active ? 8 : 0) |
				(FrCheck.Active ? 16 : 0) |
				(SaCheck.Active ? 32 : 0) |
				(SuCheck.Active ? 64 : 0);
			return l;
		}

		private void ReadLimits()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					var l = AppCMS.Db.Players.GetLimits(_playerId);
					FillLimits(l);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		private void UpdateLimits()
		{
			if (_playerId != Guid.Empty)
			{
				try
				{
					var l = ParseLimits();
					// The normalized values are written back into the widgets before saving, so
					// the panel shows what the database receives. For example, a blank day limit
					// shows 0 and an end time past a day shows one day. This happens even if the
					// save then fails.
					FillLimits(l);
					AppCMS.Db.Players.UpdateLimits(_playerId, l);
					// Builds the day list for the log from the check box labels, in
					// Monday-to-Sunday order. For example, only the first two checked gives their
					// labels followed by a comma each, and the trailing comma is then trimmed.
					var sb = new StringBuilder();
					if (MoCheck.Active)
						sb.AppendFormat("{0},", MoCheck.Label);
					if (TuCheck.Active)
						sb.AppendFormat("{0},", TuCheck.Label);
					if (WeCheck.Active)
						sb.AppendFormat("{0},", WeCheck.Label);
					if (ThCheck.Active)
						sb.AppendFormat("{0},", ThCheck.Label);
					if (FrCheck.Active)
						sb.AppendFormat("{0},", FrCheck.Label);
					if (SaCheck.Active)
						sb.AppendFormat("{0},", SaCheck.Label);
					if (SuCheck.Active)
						sb.AppendFormat("{0},", SuCheck.Label);
					string dow = sb.ToString();
					if (!String.IsNullOrEmpty(dow))
						dow = dow.TrimEnd(',');
					string info = String.Format("Для плеера {0} изменились настройки ограничения трафика: время с {1} по {2}, дни недели {3}, максиммальный объём {4}/{5}/{6} (сутки/неделя/месяц)",
					                            ActivePlayerId, l.TimeFrom, l.TimeTo, dow, l.DayLimit, l.WeekLimit, l.MonthLimit);
					_logger.Info(info);
					_logger.Debug("For player {0} changed traffic policy: time from {1} to {2}, week days {3}, max volume {4}/{5}/{6} (day/week/month)",
					              ActivePlayerId, l.TimeFrom, l.TimeTo, dow, l.DayLimit, l.WeekLimit, l.MonthLimit);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		protected void OnTrafficApplyButtonClicked(object sender, EventArgs e)
		{
			UpdateLimits();
		}

		protected void OnDefaultDurationApplyButtonClicked(object sender, EventArgs e)
		{
			UpdateDefaultDurationS();
		}

		protected void OnSavePlayerSettingsActionActivated(object sender, EventArgs e)
		{
			// Runs the six writes in this fixed order. Each one wraps its own database call in a
			// DbException handler, so an error in one is reported inside that method.
			UpdateVolume();
			UpdateLimits();
			UpdateMetrics();
			UpdateFade();
			UpdateDefaultDurationS();
			UpdateReportDisabled();
		}

		protected void OnUndoPlayerSettingsActionActivated(object sender, EventArgs e)
		{
			// Rereads the same three groups as the ActivePlayerId setter, which discards any edits
			// not yet saved.
			ReadReport();
			ReadLimits();
			ReadPlayerData();
		}
	}
}
