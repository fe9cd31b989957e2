using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CMSMySQLLayer;
using Gtk;
using Hyena;
using Playlist.Data;
using TorroRen.CMS;
using TorroRen.CMS.StateProviders;
using Xunit;
using static TorroRen.Tests.Widgets;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024 player card: general tab with notes, licence tab, renaming, settings tab (PlayerProperties),
	/// programme tab (TimesheetExtWidget over PlaylistDirectory, 025 validator, 033 loader, StateProviders).
	/// The card is built as MainWindow builds it for a selected player, on the test database, under Xvfb.
	/// </summary>
	public class PlayerCardTests
	{
		private static readonly Type AppCms = typeof(PlayerWidget).Assembly.GetType("TorroRen.CMS.AppCMS");

		private static T Field<T>(object widget, string name)
		{
			return (T)widget.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget);
		}

		/// <summary>Runs the step and answers the message box it opens; returns the box's text (null: none).</summary>
		private static string Answer(ResponseType response, System.Action step)
		{
			string text = null;
			uint id = GLib.Timeout.Add(50, () =>
			{
				var box = Gtk.Window.ListToplevels().OfType<MessageDialog>().FirstOrDefault(w => w.Visible);
				if (box == null)
					return true;
				text = box.Text;
				box.Respond(response);
				return false;
			});
			step();
			if (text == null)
				GLib.Source.Remove(id);
			return text;
		}

		/// <summary>
		/// What AppCMS sets up after the login (database, bundle and client managers, main window), then a new
		/// player named <paramref name="name"/> and its card, on the given tab.
		/// </summary>
		private static PlayerWidget OpenCard(Database db, string name, int page, out Guid pid)
		{
			Application.Init();
			AppCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
			AppCms.GetField("_bm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new BundleManager());
			AppCms.GetField("_cm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ClientsManager());
			var id = pid = Guid.NewGuid();
			db.Players.InsertNewPlayer(pid, "1.0", "HW-" + pid, "MAC-" + pid);
			db.Players.UpdatePlayerName(pid, name);
			var card = new PlayerWidget(new PointTreeNode(db.Players.GetAllPlayers().Single(p => p.PlayerID == id)));
			Find<Notebook>(card, "PlayerPlaylist").Page = page;
			return card;
		}

		private static void AddNote(PlayerWidget card, string text)
		{
			Field<Gtk.Action>(card, "AddNoteAction").Activate();
			var window = Gtk.Window.ListToplevels().OfType<PlayerNoteWindow>().Last(w => w.Visible);
			Find<TextView>(window, "TextView").Buffer.Text = text;
			Find<Button>(window, "ButtonOK").Click();
		}

		// On the general tab two notes are added and one removed, payouts and the service state set; Save
		// stores them all.
		[Fact]
		public void General_NotesPayoutsServiceState_SavedBySave()
		{
			var me = TestDb.SignIn("SuperAdmin");
			me.Login = "card-" + me.Id.ToString("N").Substring(0, 8);
			using (var db = TestDb.Open())
			{
				db.UserAccounts.InsertUserAccount(new DbLayer.DTO.UserAccount { Id = me.Id, Login = me.Login, Name = me.Name, Password = "Secret123", UserClaims = new DbLayer.DTO.UserClaim[0] });
				Guid pid;
				var card = OpenCard(db, "Касса общая", 0, out pid);
				AddNote(card, "Первая");
				AddNote(card, "Вторая");
				AddNote(card, "Лишняя");
				var notes = Find<TreeView>(card, "NotesTreeView");
				TreeIter last;
				notes.Model.IterNthChild(out last, 2);
				notes.Selection.SelectIter(last);
				Field<Gtk.Action>(card, "RemoveNoteAction").Activate();
				Find<Entry>(card, "entryPayoutRightsSum").Text = "150,50";
				Find<Entry>(card, "entryPayoutPlayerSum").Text = "200";
				Find<ComboBox>(card, "comboPlayerServiceState").Active = 4;   // Тестовый период, id 3
				var error = Answer(ResponseType.Close, () => Field<Gtk.Action>(card, "saveGeneralAction").Activate());
				card.Destroy();

				Assert.Null(error);
				Assert.Equal(new[] { "Вторая", "Первая" }, db.Players.GetPlayerNotes(pid).Select(n => n.Text).OrderBy(t => t));
				Assert.Equal(me.Login, db.Players.GetPlayerNotes(pid).First().UserLogin);
				Assert.Equal(150.50m, TestDb.Scalar("SELECT PayoutRightsSum FROM players WHERE PlayerID=@p0", pid.ToString()));
				Assert.Equal(200m, TestDb.Scalar("SELECT PayoutPlayerSum FROM players WHERE PlayerID=@p0", pid.ToString()));
				Assert.Equal(3, db.DbPlayerServiceState.GetPlayerServiceState(pid).StateId);
			}
		}

		// A mistyped payout is reported and nothing of the payouts is stored; the program keeps running.
		[Fact]
		public void General_MistypedPayout_ReportedNotStored()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var card = OpenCard(db, "Касса опечатка", 0, out pid);
				Find<Entry>(card, "entryPayoutRightsSum").Text = "12,3x";
				var message = Answer(ResponseType.Close, () => Field<Gtk.Action>(card, "saveGeneralAction").Activate());
				card.Destroy();

				Assert.Equal("Неверный формат суммы выплат.", message);
				Assert.Equal(0m, TestDb.Scalar("SELECT PayoutRightsSum FROM players WHERE PlayerID=@p0", pid.ToString()));
			}
		}

		// The licence tab stores user and period on Enter, activation on the toggle (expiry = renewal +
		// period), shows the PIN the database makes, and "Отвязать ключ" after the question clears the hardware key.
		[Fact]
		public void Licence_EditActivateUnbind_Stored()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var card = OpenCard(db, "Касса лицензия", 5, out pid);
				var user = Find<Entry>(card, "LicenseUserEntry");
				user.Text = "ООО Ромашка";
				user.Activate();
				var period = Find<SpinButton>(card, "LicensePeriodSpin");
				period.Value = 12;
				period.Activate();
				Find<ToggleButton>(card, "btnLicenseState").Click();
				Find<Button>(card, "buttonPinRefresh").Click();
				var pinShown = Find<Entry>(card, "PinEntry").Text;
				Answer(ResponseType.Yes, () => Find<Button>(card, "ButtonDisconnectKey").Click());
				card.Destroy();

				string name, email, key;
				int months;
				long created, renewed, expires;
				bool active;
				db.Players.GetPlayerLicense(pid, out name, out email, out key, out months, out created, out renewed, out expires, out active);
				Assert.Equal("ООО Ромашка", name);
				Assert.Equal(12, months);
				Assert.True(active);
				Assert.Equal(DateTimeUtil.ToDateTime(renewed).AddMonths(12), DateTimeUtil.ToDateTime(expires));
				Assert.True(Guid.TryParse(key, out _));
				Assert.Equal(db.Players.GetPlayerPin(pid).ToString("00000000"), pinShown);
				Assert.Equal("", TestDb.Scalar("SELECT HardwareID FROM players WHERE PlayerID=@p0", pid.ToString()));
			}
		}

		// Renaming from the card: an empty name is refused with a message and the stored name is shown again.
		[Fact]
		public void Rename_EmptyName_RefusedOldNameShown()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var card = OpenCard(db, "Касса старая", 0, out pid);
				var entry = Find<Entry>(card, "PlayerNameEntry");
				entry.Text = "";
				var message = Answer(ResponseType.Ok, () => entry.Activate());
				var shown = entry.Text;
				card.Destroy();

				Assert.Equal("Переименование плеера не удалось", message);
				Assert.Equal("Касса старая", shown);
				Assert.Equal("Касса старая", db.Players.GetAllPlayers().Single(p => p.PlayerID == pid).Name);
			}
		}

		// The settings tab saves volumes, fades, default step, video size, the report switch and limits;
		// a new tab reads them back.
		[Fact]
		public void Settings_Save_ReadBack()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var card = OpenCard(db, "Касса настройки", 4, out pid);
				var settings = Find<PlayerProperties>(card, "playerproperties1");
				Find<HScale>(settings, "BgVolumeScale").Value = 50;
				Find<HScale>(settings, "ReelVolumeScale").Value = 70;
				Find<HScale>(settings, "CrossfadeScale").Value = 3;
				Find<HScale>(settings, "DefaultDurationScale").Value = 27;
				Find<ComboBoxEntry>(settings, "WidthCombo").Entry.Text = "1280";
				Find<CheckButton>(settings, "ReportDisableCheck").Active = true;
				Find<CheckButton>(settings, "EnableTrafficCheck").Active = true;
				Find<Entry>(settings, "TrafficTimeFromEntry").Text = "09:00";
				Find<Entry>(settings, "TrafficDayEntry").Text = "100";
				Find<CheckButton>(settings, "WeCheck").Active = true;
				var error = Answer(ResponseType.Close, () => Field<Gtk.Action>(settings, "savePlayerSettingsAction").Activate());
				card.Destroy();

				Assert.Null(error);

				var read = new PlayerProperties { ActivePlayerId = pid };
				Assert.Equal(new[] { 50d, 70d, 3d, 27d }, new[] { "BgVolumeScale", "ReelVolumeScale", "CrossfadeScale", "DefaultDurationScale" }
					.Select(n => Find<HScale>(read, n).Value));
				Assert.Equal("1280", Find<ComboBoxEntry>(read, "WidthCombo").Entry.Text);
				Assert.True(Find<CheckButton>(read, "ReportDisableCheck").Active);
				var limits = db.Players.GetLimits(pid);
				Assert.True(limits.LimitsEnabled);
				Assert.Equal(new object[] { TimeSpan.FromHours(9), 100L, 4 }, new object[] { limits.TimeFrom, limits.DayLimit, limits.DaysOfWeekMask });
				read.Destroy();
			}
		}

		// "Применить" of the limits stores them alone; an unreadable time becomes 00:00 and a time past one day
		// is cut to 24:00.
		[Fact]
		public void Settings_TrafficApply_StoresParsedLimits()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid pid;
				var card = OpenCard(db, "Касса трафик", 4, out pid);
				var settings = Find<PlayerProperties>(card, "playerproperties1");
				Find<CheckButton>(settings, "EnableTrafficCheck").Active = true;
				Find<Entry>(settings, "TrafficTimeFromEntry").Text = "9:0x";
				Find<Entry>(settings, "TrafficTimeToEntry").Text = "2.00:00";
				Find<Entry>(settings, "TrafficWeekEntry").Text = "500";
				Find<Button>(settings, "TrafficApplyButton").Click();
				var shownFrom = Find<Entry>(settings, "TrafficTimeFromEntry").Text;
				card.Destroy();

				var limits = db.Players.GetLimits(pid);
				Assert.Equal("00:00:00", shownFrom);
				Assert.Equal(new object[] { true, TimeSpan.Zero, TimeSpan.FromDays(1), 500L },
					new object[] { limits.LimitsEnabled, limits.TimeFrom, limits.TimeTo, limits.WeekLimit });
			}
		}

		/// <summary>The programme tab of a new player whose directory offers the two new playlists.</summary>
		private static TimesheetExtWidget OpenProgramme(Database db, string[] playlists, out PlayerWidget card, out Guid pid)
		{
			// The wait window of the programme's load greys the main window out meanwhile. MainWindow's constructor
			// needs the entry assembly, which the test runner's domain lacks, so a bare GTK window stands in for it.
			if (AppCms.GetProperty("MainWin").GetValue(null) == null)
			{
				var main = FormatterServices.GetUninitializedObject(typeof(MainWindow));
				typeof(Gtk.Window).GetConstructor(new[] { typeof(WindowType) }).Invoke(main, new object[] { WindowType.Toplevel });
				AppCms.GetField("_mainWin", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, main);
			}
			foreach (var name in playlists)
				db.Bundles.Insert(Guid.NewGuid(), name);
			card = OpenCard(db, "Касса программа", 2, out pid);
			var programme = Find<TimesheetExtWidget>(card, "timesheetextwidget1");
			var directory = Find<TreeView>(programme, "AvailPlaylistsList");
			foreach (var name in playlists)
			{
				TreeIter iter;
				directory.Model.GetIterFirst(out iter);
				while (((BaseTreeNode)directory.Model.GetValue(iter, 0)).Name != name)
					directory.Model.IterNext(ref iter);
				directory.Selection.SelectIter(iter);
				Field<Gtk.Action>(programme, "addPlaylistAction").Activate();
			}
			return programme;
		}

		/// <summary>Types into a cell of the selected programme row, as the table's editor does.</summary>
		private static void Edit(TimesheetExtWidget programme, int column, string text)
		{
			var sheet = Find<TreeView>(programme, "PlaylistSheet");
			TreeIter iter;
			sheet.Selection.GetSelected(out iter);
			GLib.Signal.Emit(sheet.Columns[column].CellRenderers[0], "edited", sheet.Model.GetPath(iter).ToString(), text);
		}

		// Two playlists added from the directory, a row's hours edited (a mistyped time is ignored), saved,
		// then "Установить" saves and queues the generation, which the state provider reports.
		[Fact]
		public void Programme_AddEditSaveInstall_StoredAndQueued()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				PlayerWidget card;
				Guid pid;
				var programme = OpenProgramme(db, new[] { "Утро П1", "Вечер П1" }, out card, out pid);
				Edit(programme, 5, "18:00");
				Edit(programme, 6, "2x:00");
				Field<Gtk.Action>(programme, "saveAction").Activate();
				var stored = db.PlaylistExt.GetPlaylistByPlayer(pid).OrderBy(p => p.StartTimeS).ToList();
				var question = Answer(ResponseType.Yes, Find<Button>(programme, "GenerateButton").Click);
				card.Destroy();

				Assert.Equal(new[] { "Утро П1 36000-79200 50", "Вечер П1 64800-79200 50" },
					stored.Select(p => p.Name + " " + p.StartTimeS + "-" + p.EndTimeS + " " + p.Percent));
				Assert.All(stored, p => Assert.Equal(DateTimeUtil.ToTimeT(DateTime.Today.AddMonths(120)), p.End));
				Assert.Equal("Предыдущее расписание плеера будет стёрто. Продолжить?", question);
				Assert.StartsWith("Задание на обновление плейлиста поставлено: ", PlaylistGenerateStateProvider.GetPlaylistState(pid));
			}
		}

		// "Сгенерировать" without "Сохранить" first stores and generates the rows shown, a just added playlist
		// among them.
		[Fact]
		public void Programme_GenerateWithoutSave_StoresShownRows()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				PlayerWidget card;
				Guid pid;
				var programme = OpenProgramme(db, new[] { "Утро П3" }, out card, out pid);
				Answer(ResponseType.Yes, Find<Button>(programme, "GenerateButton").Click);
				card.Destroy();

				Assert.Equal(new[] { "Утро П3" }, db.PlaylistExt.GetPlaylistByPlayer(pid).Select(p => p.Name));
			}
		}

		// 025: a row whose end date has passed is invalid and disables Save; moving the end date on enables it. Dates
		// are typed as the grid shows them.
		[Fact]
		public void Programme_PastRow_DisablesSaveUntilFixed()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				PlayerWidget card;
				Guid pid;
				var programme = OpenProgramme(db, new[] { "Прошлое П2" }, out card, out pid);
				var save = Field<Gtk.Action>(programme, "saveAction");
				Edit(programme, 1, "01.01.2020");
				Edit(programme, 3, "05.01.2020");
				var pastSensitive = save.Sensitive;
				Edit(programme, 3, DateTime.Today.AddDays(1).ToString("dd.MM.yyyy"));
				var fixedSensitive = save.Sensitive;
				card.Destroy();

				Assert.False(pastSensitive);
				Assert.True(fixedSensitive);
			}
		}

		// The programme is saved in one transaction: a failure half-way leaves the stored programme as it was.
		[Fact]
		public void Programme_FailedSave_KeepsStoredProgramme()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				AppCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
				var pid = Guid.NewGuid();
				db.Players.InsertNewPlayer(pid, "1.0", "HW-" + pid, "MAC-" + pid);
				var manager = new PlaylistExtManager(pid);
				for (int i = 0; i < 2; i++)
					manager.Add(new TimesheetItem { PlaylistID = Guid.NewGuid(), PlayerID = pid, BundleID = Guid.NewGuid(), WeekDays = DbLayer.DTO.DaysOfTheWeek.All, Percent = 50, Reels = new System.Collections.Generic.List<TimesheetReelItem>() });
				manager.SaveData();
				var broken = new PlaylistExtManager(pid);
				broken.Add(new TimesheetItem { PlaylistID = Guid.NewGuid(), PlayerID = pid, Percent = 50, Reels = null });

				Assert.ThrowsAny<Exception>(() => broken.SaveData());
				Assert.Equal(2, db.PlaylistExt.GetPlaylistByPlayer(pid).Count());
			}
		}

		// Generation state: none yet, queued (a problem after 10 minutes), failed, done.
		[Fact]
		public void GenerationState_FollowsTaskAndUpdate()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				AppCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
				var pid = Guid.NewGuid();
				db.Players.InsertNewPlayer(pid, "1.0", "HW-" + pid, "MAC-" + pid);
				bool problem;
				Assert.Equal("Плейлист не устанавливался", PlaylistGenerateStateProvider.GetPlaylistState(pid, out problem));

				var task = db.Players.GeneratePlaylist(Guid.Empty, pid);
				PlaylistGenerateStateProvider.GetPlaylistState(pid, out problem);
				Assert.False(problem);
				TestDb.Scalar("UPDATE playlisttask SET Time = NOW() - INTERVAL 11 MINUTE WHERE PlaylistTaskID=@p0", task.ToString());
				Assert.StartsWith("Задание на обновление плейлиста поставлено: ", PlaylistGenerateStateProvider.GetPlaylistState(pid, out problem));
				Assert.True(problem);

				db.Players.PlaylistTaskSetError(task);
				Assert.StartsWith("Обновление не выполнено: ", PlaylistGenerateStateProvider.GetPlaylistState(pid, out problem));
				Assert.True(problem);

				db.Players.PlaylistTaskDone(task);
				db.Players.SetProgramUpdateForPlayer(pid);
				Assert.StartsWith("Плейлист обновлен: ", PlaylistGenerateStateProvider.GetPlaylistState(pid, out problem));
				Assert.False(problem);
			}
		}
	}
}
