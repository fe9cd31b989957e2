using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BatchReportGenerator;
using ClosedXML.Excel;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using Gtk;
using MediaBase.Core;
using MediaBase.Core.Entities;
using TorroRen.CMS;
using TorroRen.CMS.PlayLogsClient;
using TorroRen.Tests;
using TrackInfoExCore;
using Xunit;
using PlayLog = TorroRen.CMS.PlayLog;
using static TorroRen.Tests.Widgets;

// The play-log tab (PlayLog over PlayLogService, 023 and the stand-in on
// 127.0.0.1:18082, names from the database and the MediaBase stand-in on :18081), the player statistics CSV export and the
// batch-report wizard (001 presenter and view, 030 workbooks). Uses the test MariaDB and the X display of the test run.
public class ReportsAndLogsTests
{
	const string MediaServerUri = "http://127.0.0.1:18081";
	static readonly Guid Summer = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000001");   // Ночные Огни - Летний вечер
	static readonly Guid Coffee = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000002");   // The Quiet Room - Morning Coffee
	static readonly Guid Cafe = new Guid ("5e1a0000-0000-4000-8000-000000000001");     // a player of playlogs.csv
	static readonly Type App = typeof (PlayLog).Assembly.GetType ("TorroRen.CMS.AppCMS");

	static long TimeT (DateTime utc) => (long)(utc - new DateTime (1970, 1, 1)).TotalSeconds;

	static void Pump (Func<bool> done, int rounds = 1500)
	{
		for (int i = 0; i < rounds && !done (); i++) {
			while (Application.EventsPending ())
				Application.RunIteration ();
			Thread.Sleep (20);
		}
	}

	static void SetApp (string field, object value) =>
		App.GetField (field, BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, value);

	/// <summary>The console's statics as after its start: database, mediabase on, play-logs client at the url.</summary>
	static CMSMySQLLayer.Database StartConsole (string playLogsUrl)
	{
		Application.Init ();
		TestDb.SignIn ("SuperAdmin");
		var db = TestDb.Open ();
		SetApp ("_db", db);
		SetApp ("_mbClient", new MediaBaseClient (MediaServerUri));
		SetApp ("_playLogsClient", new CPlayLogsClient (playLogsUrl));
		App.GetProperty ("EnableMediabase").SetValue (null, true);
		return db;
	}

	static string[] Rows (TreeView table) =>
		((ListStore)table.Model).Cast<object[]> ().Select (r => string.Join ("|", r)).ToArray ();

	// A day typed into the play-log tab lists the player's plays from the play-logs server with start = end - the
	// design's length and "Artist - Title" from the mediabase; a play whose track has no design is left out.
	[Fact]
	public void PlayLog_TypedDayListsPlaysWithNames ()
	{
		var db = StartConsole ("http://127.0.0.1:18082/api");
		var main = new Guid ("b0a1e000-0000-4000-8000-000000000001");
		var adverts = new Guid ("b0a1e000-0000-4000-8000-000000000002");
		if (db.Bundles.GetBundle (main) == null) {
			db.Bundles.Insert (main, "Основной эфир");
			db.Bundles.Insert (adverts, "Рекламные ролики");
			var mb = new MediaBaseClient (MediaServerUri);
			foreach (var n in new [] { 1, 2, 3, 4, 5, 6, 7, 11, 12 })   // 8 (Rain Walk) gets no design
				DesignUtils.DesignUtils.CheckAndCreateDesign (db, mb.GetTrack (new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-0000000000" + n.ToString ("00"))), n > 10 ? adverts : main);
		}
		var log = new PlayLog ();
		try {
			log.ActivePlayerId = Cafe;
			var entry = Find<Entry> (log, "dateTimeEntry");
			entry.Text = "02.05.2024";
			entry.Activate ();

			var rows = Rows (Find<TreeView> (log, "LogTable"));
			Assert.Equal (new [] {
				"02.05.2024 09:00:00|02.05.2024 09:03:25|Ночные Огни - Летний вечер",
				"02.05.2024 09:03:25|02.05.2024 09:06:32|The Quiet Room - Morning Coffee",
				"02.05.2024 09:06:32|02.05.2024 09:10:15|Neon Avenue - City Lights",
				"02.05.2024 09:10:15|02.05.2024 09:10:35|Студия Эфир - Скидки недели",
			}, rows.Take (4));
			Assert.DoesNotContain (rows, r => r.Contains ("Rain Walk"));
			Assert.Equal ("||Загрузить более новые записи", rows.Last ());
			Assert.Equal ("02.05.2024 09:03:25", entry.Text);
		} finally {
			log.Destroy ();
		}
	}

	// With the play-logs server not answering the tab shows the no-data row instead of failing.
	[Fact]
	public void PlayLog_ServerDown_ShowsNoData ()
	{
		StartConsole ("http://127.0.0.1:18099/api");
		var log = new PlayLog ();
		try {
			log.ActivePlayerId = Cafe;
			Assert.Equal (new [] { "||Нет данных за выбранный период" }, Rows (Find<TreeView> (log, "LogTable")));
		} finally {
			log.Destroy ();
			SetApp ("_playLogsClient", null);
		}
	}

	// "Save As" on the statistics tab with the English version writes every player as a comma-separated row,
	// the name quoted (quotes doubled).
	[Fact]
	public void PlayerStats_SaveAsWritesCsv ()
	{
		var db = StartConsole ("http://127.0.0.1:18082/api");
		var pid = Guid.NewGuid ();
		db.Players.InsertNewPlayer (pid, "1.0", "HW-S1", "MAC-S1");
		var tag = pid.ToString ("N").Substring (0, 6);
		var name = "Магазин \"Север\" " + tag;
		db.Players.UpdatePlayerName (pid, name);
		var registered = db.Players.GetAllPlayersStats ().Single (p => p.Name == name).Registered;
		var dir = Path.Combine (Path.GetTempPath (), "stat-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		var widget = new PlayerStatWidget ();
		try {
			Find<RadioButton> (widget, "EnglishVersionButton").Active = true;
			// The file chooser's Run loop: pick the folder and name as a user would, then accept (again until the
			// chooser has read the folder and closes).
			int step = 0;
			GLib.Timeout.Add (200, () => {
				var chooser = Window.ListToplevels ().OfType<FileChooserDialog> ().FirstOrDefault (w => w.Visible);
				if (chooser == null)
					return step == 0;
				if (step++ == 0) {
					chooser.SetCurrentFolder (dir);
					chooser.CurrentName = "players.csv";
				} else
					chooser.Respond (ResponseType.Accept);
				return true;
			});
			Find<Button> (widget, "StateSaveButton").Click ();

			var lines = File.ReadAllLines (Path.Combine (dir, "players.csv"));
			Assert.Equal ("Название плеера,Зарегиcтрирован,Последнее подключение", lines [0]);
			Assert.Contains ("\"Магазин \"\"Север\"\" " + tag + "\"," + registered.ToString ("G") + ","
				+ DateTime.MinValue.ToString ("G"), lines);
		} finally {
			widget.Destroy ();
			Directory.Delete (dir, true);
		}
	}

	// The wizard as the main window opens it for a group; both workbooks count every play of the checked players
	// (summed over players, the last day of the period included, adverts left out). Each run, also one with no player
	// ticked, ends with the dialog usable and the final status shown.
	[Fact]
	public void BatchReport_WizardWritesSummedPlaysOfThePeriod ()
	{
		var db = StartConsole ("http://127.0.0.1:18082/api");
		var advert = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000011");
		var players = new List<PlayerInfo> ();
		foreach (var name in new [] { "Юг 1", "Юг 2" }) {
			var pid = Guid.NewGuid ();
			db.Players.InsertNewPlayer (pid, "1.0", "HW-" + name, "MAC-" + name);
			players.Add (new PlayerInfo { PlayerID = pid, Name = name, State = 1 });
		}
		var bid = Guid.NewGuid ();
		db.Bundles.Insert (bid, "Юг");
		var day = new DateTime (2031, 1, 10, 12, 0, 0, DateTimeKind.Utc);
		var lastDay = new DateTime (2031, 1, 31, 18, 0, 0, DateTimeKind.Utc);
		db.PlayLogs.Insert (players [0].PlayerID, new [] {
			new DbLayer.DTO.PlayLog { BundleId = bid, URN = Summer, Played = new List<long> { TimeT (day), TimeT (day.AddHours (1)), TimeT (lastDay) } },
			new DbLayer.DTO.PlayLog { BundleId = bid, URN = advert, Played = new List<long> { TimeT (day.AddHours (2)) } },
		});
		db.PlayLogs.Insert (players [1].PlayerID, new [] {
			new DbLayer.DTO.PlayLog { BundleId = bid, URN = Summer, Played = new List<long> { TimeT (day) } },
			new DbLayer.DTO.PlayLog { BundleId = bid, URN = Coffee, Played = new List<long> { TimeT (lastDay), TimeT (lastDay.AddDays (1)) } },
		});

		var cwd = Directory.GetCurrentDirectory ();
		var dir = Path.Combine (Path.GetTempPath (), "reports-" + Guid.NewGuid ().ToString ("N"));
		Directory.CreateDirectory (dir);
		Directory.SetCurrentDirectory (dir);
		View view = null;
		try {
			new Presenter (db, new MediaBaseClient (MediaServerUri), players).Initialize ().Wait ();
			view = Window.ListToplevels ().OfType<View> ().Single (w => w.Visible);
			Pump (() => view.Players.Count == 2);
			Find<QSWidgetLib.DatePicker> (view, "datepickerFrom").Date = new DateTime (2031, 1, 1);
			Find<QSWidgetLib.DatePicker> (view, "datepickerTo").Date = new DateTime (2031, 1, 31);
			Find<ToggleButton> (view, "toggleSelectAll").Active = true;
			var ok = Find<Button> (view, "buttonOk");
			var status = Find<Label> (view, "labelStatus");
			void Run ()
			{
				status.Text = "";
				ok.Click ();
				Pump (() => ok.Sensitive && status.Text != "");
				Assert.Equal ("Операция успешно завершена", status.Text);   // the final status is the last one shown
			}
			Run ();

			string Cells (string file, string sheet, int first, params int[] columns)
			{
				using (var book = new XLWorkbook (Path.Combine (dir, "Отчёты", file))) {
					var s = book.Worksheet (sheet);
					return string.Join (";", Enumerable.Range (first, 3).Select (r => string.Join ("|", columns.Select (c => s.Cell (r, c).GetString ()))));
				}
			}
			Assert.Equal ("Morning Coffee|The Quiet Room|1;Летний вечер|Ночные Огни|4;||",
				Cells ("Отчет ВОИС КИМ - 1.1.2031-31.1.2031.xlsx", "Лист1", 14, 1, 3, 5));
			Assert.Equal ("Morning Coffee|1|инстр.;Летний вечер|4|песн.;||",
				Cells ("Отчет РАО - 1.1.2031-31.1.2031.xlsx", "Лист2", 8, 1, 4, 5));

			Find<ToggleButton> (view, "toggleSelectAll").Active = false;   // no player ticked: empty workbooks, dialog usable
			Run ();
		} finally {
			view?.Destroy ();
			Directory.SetCurrentDirectory (cwd);
			Directory.Delete (dir, true);
		}
	}

	// Plays of tracks without a title (or artist) are merged by what they have instead of aborting the batch.
	[Fact]
	public void ReportComparer_MergesTracksWithMissingTitle ()
	{
		TrackInfoReportDecorator Track (string title, string artist, int count) =>
			new TrackInfoReportDecorator (new TrackInfo { Id = Guid.NewGuid (), Title = title, Artist = artist }, count);
		var merged = new [] { Track (null, "Студия Эфир", 2), Track (null, "Студия Эфир", 3), Track ("Эфир", null, 1), Track ("Эфир", null, 1) }
			.GroupBy (x => x, new TrackInfoReportTitleArtistDecoratorComparer ())
			.Select (g => g.Sum (t => t.Count));
		Assert.Equal (new [] { 5, 2 }, merged);
	}
}
