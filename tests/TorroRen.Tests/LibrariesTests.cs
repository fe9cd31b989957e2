using System;
using System.IO;
using System.Linq;
using System.Threading;
using ClosedXML.Excel;
using DbLayer.DTO;
using Gtk.ContainerExtensions;
using MediaBase.Core;
using MediaBase.Core.Entities;
using MediaBaseCommander;
using OpenXml.TemplateGenerators;
using PlayerLog;
using TorroRen.Tests;
using Xunit;

// The GTK libraries and their outside code: 030's RAO workbook (with RSDN's amount in words), 031 work log, 021 filter
// building, 003 playlist settings. Uses the test MariaDB, the MediaBase stand-in (127.0.0.1:18081, tracks.json) and the
// X display of the test run.
public class LibrariesTests
{
	const string MediaServerUri = "http://127.0.0.1:18081";
	static readonly Guid Summer = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000001");   // Ночные Огни - Летний вечер, Vocal
	static readonly Guid Coffee = new Guid ("0b6f6a0e-1c2d-4e5f-8a9b-000000000002");   // The Quiet Room - Morning Coffee, Jazz 2012

	static long TimeT (DateTime utc) => (long)(utc - new DateTime (1970, 1, 1)).TotalSeconds;

	static string TempFile (string name) => Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ("N") + "-" + name);

	static void InitGtk ()
	{
		Gtk.Application.Init ();
	}

	// RAO: a reward is written as roubles and kopecks and in words (thousands are feminine, 11-14 take "рублей").
	[Fact]
	public void RaoReport_WritesRewardInWords ()
	{
		var culture = Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo ("ru-RU");
		try {
			var rao = TempFile ("rao.xlsx");
			RaoReportGeneratorFactory.GetGenerator (rao).FromDate (new DateTime (2030, 3, 1)).ToDate (new DateTime (2030, 3, 31))
				.WithRewardSum (2011.5).WithPlayedTracks (new TrackInfoExCore.TrackInfoReportDecorator[0]).GenerateReport ();
			using (var book = new XLWorkbook (rao)) {
				var sheet = book.Worksheet ("Лист1");
				Assert.Equal ("2011", sheet.Cell (19, 25).GetString ());
				Assert.Equal ("50", sheet.Cell (19, 34).GetString ());
				Assert.Equal ("Две тысячи одиннадцать рублей", sheet.Cell (25, 11).GetString ());
			}
		} finally {
			Thread.CurrentThread.CurrentCulture = culture;
		}
	}

	// The work log of a day names downloaded tracks from the mediabase; an empty day gives the placeholder row.
	[Fact]
	public void PlayerLog_ReadsDayWithTrackNamesOrPlaceholder ()
	{
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			var pid = Guid.NewGuid ();
			db.Players.InsertNewPlayer (pid, "1.0", "HW-L1", "MAC-L1");
			var source = new EventSource { SourceID = Guid.NewGuid (), Name = "Загрузчик" };
			db.EventLog.InsertSources (new [] { source });
			var day = new DateTime (2030, 5, 20, 0, 0, 0, DateTimeKind.Utc);
			db.EventLog.Insert (pid, new [] {
				new EventLog { EventID = Guid.NewGuid (), SourceID = source.SourceID, Level = 2, Code = 90210, Data = Summer.ToString (), LoggedUtc = TimeT (day.AddHours (10)) },
				new EventLog { EventID = Guid.NewGuid (), SourceID = source.SourceID, Level = 4, Code = 1, Data = "Ошибка связи", LoggedUtc = TimeT (day.AddHours (11)) },
			});
			var model = new PlayerLogModel (db, pid, new MediaBaseClient (MediaServerUri));

			var log = model.GetProtocols (day, day);
			Assert.Equal (new [] { "Ошибка связи|", Summer + "|Ночные Огни - Летний вечер" }, log.Select (x => x.Data + "|" + x.DisplayName));

			var empty = model.GetProtocols (day.AddDays (1), day.AddDays (1)).Single ();
			Assert.Equal ("Нет данных за выбранный период", empty.Data);
		}
	}

	// The commander's filter combos, found by name, build the criteria the mediabase counts with;
	// a filter data answer refills each combo from its own list.
	[Fact]
	public void MediaBaseCommander_CombosBuildFilterCriteria ()
	{
		InitGtk ();
		var view = new MediaBaseCommanderView ("Утро");
		try {
			FilterCriteria criteria = null;
			view.AllFilterChanged += (s, e) => criteria = e.Parameter;
			var combos = view.GetAllChildWidgetsOfType<Gtk.ComboBoxEntry> ().ToDictionary (c => c.Name);
			Assert.Equal (18, combos.Count);
			combos ["comboTrackGenre"].Entry.Text = " Jazz ";
			combos ["comboTrackYearTo"].Entry.Text = "2013";
			combos ["comboTrackBpmFrom"].Entry.Text = "быстро";

			Assert.Equal ("Jazz", criteria.Genre);
			Assert.Equal (2013, criteria.EndYear);
			Assert.Null (criteria.BeginBeatsPerMinute);
			criteria.Count = int.MaxValue;
			Assert.Equal (new [] { Coffee }, new MediaBaseClient (MediaServerUri).Filter (criteria).Select (t => t.Id));

			view.UpdateAllCombo (new FilterData { Genres = new [] { "Jazz", "Lounge" }, Artists = new [] { "Neon Avenue" },
				Moods = new string[0], Tempos = new string[0], Albums = new string[0], Compositors = new string[0], Titles = new string[0],
				Remixers = new string[0], Licenses = new string[0], Tags = new string[0], TypesOfVocal = new string[0], FileSources = new string[0],
				Tonalities = new string[0], Languages = new string[0], BeginBeatsPerMinutes = new int[0], EndBeatsPerMinutes = new int[0],
				BeginYears = new [] { 2012 }, EndYears = new int[0] });
			string[] Items (string name) => ((Gtk.ListStore)combos [name].Model).Cast<object[]> ().Select (r => (string)r [0]).ToArray ();
			Assert.Equal (new [] { "Jazz", "Lounge" }, Items ("comboTrackGenre"));
			Assert.Equal (new [] { "Neon Avenue" }, Items ("comboTrackArtist"));
			Assert.Equal (new [] { "2012" }, Items ("comboTrackYearFrom"));
		} finally {
			view.Destroy ();
		}
	}

	// The playlist settings dialog saves what was entered, the update period through its "1/2/3/6" combo.
	[Fact]
	public void BundleSettings_SaveWritesEnteredSettings ()
	{
		InitGtk ();
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			var bid = Guid.NewGuid ();
			db.Bundles.Insert (bid, "Утро");
			var root = new BundleSettings.SettingsRoot (bid, db, new MediaBaseClient (MediaServerUri), true);
			try {
				Assert.Equal ("Утро", root.View.PlaylistName);
				root.View.PlaylistName = "Вечер";
				root.View.UpdatePeriod = BundleUpdatePeriods.HalfYear;
				root.View.Commit ();
			} finally {
				((Gtk.Widget)root.View).Destroy ();
			}
			var saved = db.Bundles.GetBundleSettings (bid);
			Assert.Equal ("Вечер", saved.Name);
			Assert.Equal (BundleUpdatePeriods.HalfYear, saved.UpdatePeriod);
		}
	}

	// A tag deleted in the playlist settings comes back when the changes are cancelled.
	[Fact]
	public void BundleSettings_DeletedTagBackOnCancel ()
	{
		InitGtk ();
		TestDb.SignIn ("SuperAdmin");
		using (var db = TestDb.Open ()) {
			var bid = Guid.NewGuid ();
			db.Bundles.Insert (bid, "Теги");
			var root = new BundleSettings.SettingsRoot (bid, db, new MediaBaseClient (MediaServerUri), true);
			var view = (BundleSettings.BundleSettingsView)root.View;
			System.Action<string> call = name => view.GetType ().GetMethod (name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (view, new object [] { null, EventArgs.Empty });
			try {
				root.View.Tags = new [] { "Утро", "Кофе" };
				root.View.Commit ();
				var tags = (Gtk.TreeView)view.GetType ().GetField ("treeviewTags", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (view);
				tags.Selection.SelectPath (new Gtk.TreePath ("1"));
				call ("OnButtonRemoveTagClicked");
				Assert.Equal (new [] { "Утро" }, root.View.Tags);
				call ("OnRevertToSavedActionActivated");
				Assert.Equal (new [] { "Утро", "Кофе" }, root.View.Tags);
			} finally {
				view.Destroy ();
			}
		}
	}
}
