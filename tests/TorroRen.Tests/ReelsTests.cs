using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using DbLayer.Interface;
using Gtk;
using MediaBase.Core;
using MediaBase.Core.Entities;
using TorroRen.CMS;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024: the reels of a player (ReelWidget, RequestsManager) and copy / paste of reels and of the music
	/// schedule, regeneration (BundleSelectWindow, PointTreeNode, MainWindow's paste, PlaylistExtManager).
	/// Under Xvfb with the test database; the request test uses the MediaBase stand-in (127.0.0.1:18081).
	/// </summary>
	public class ReelsTests
	{
		private static readonly Type AppCms = typeof(LoginWindow).Assembly.GetType("TorroRen.CMS.AppCMS");
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		private static CMSMySQLLayer.Database Use()
		{
			Application.Init();
			TestDb.SignIn("SuperAdmin");
			var db = TestDb.Open();
			AppCms.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
			// As at the start of the console: the clients are loaded, the requests on first use (the client portal always
			// names the client: requests other tests left without one are dropped).
			TestDb.Scalar("DELETE FROM requests WHERE ClientID IS NULL");
			AppCms.GetField("_cm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ClientsManager());
			AppCms.GetField("_rm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			return db;
		}

		private static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Private).GetValue(o);

		private static void Pump()
		{
			while (Application.EventsPending())
				Application.RunIteration();
		}

		private static Guid NewPlayer(IDatabase db)
		{
			var id = Guid.NewGuid();
			db.Players.InsertNewPlayer(id, "1.0", "HW-" + id.ToString("N").Substring(0, 6), "MAC");
			return id;
		}

		private static Guid ReelZone(IDatabase db, Guid player) => db.Players.GetZones(player).Single(z => z.Z == 100).ZoneID;

		/// <summary>The reel tab of a player, five containers deep as in the player card (Apply and Save grey out that one).</summary>
		private static ReelWidget Open(Guid player)
		{
			var widget = new ReelWidget();
			Container parent = new Window("Ролики");
			var top = parent;
			for (int i = 0; i < 4; i++)
			{
				var box = new VBox();
				parent.Add(box);
				parent = box;
			}
			parent.Add(widget);
			top.ShowAll();
			widget.ActivePlayerId = player;
			Pump();
			return widget;
		}

		private static void Type(ReelWidget widget, string entry, string text)
		{
			Get<ComboBoxEntry>(widget, entry).Entry.Text = text;
			Pump();
		}

		private static void Run(object owner, string action)
		{
			Get<Gtk.Action>(owner, action).Activate();
			Pump();
		}

		/// <summary>Answers the modal message boxes a step opens and keeps their texts.</summary>
		private static List<string> AnswerDialogs(System.Action step)
		{
			var texts = new List<string>();
			var timer = GLib.Timeout.Add(100, () =>
			{
				foreach (var dialog in Window.ListToplevels().OfType<MessageDialog>().Where(d => d.Visible))
				{
					texts.Add(dialog.Text);
					dialog.Respond(ResponseType.Close);
				}
				return true;
			});
			try
			{
				step();
			}
			finally
			{
				GLib.Source.Remove(timer);
			}
			return texts;
		}

		private static string WavFile(string name, int seconds)
		{
			string path = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".wav");
			using (var w = new BinaryWriter(File.Create(path)))
			{
				int data = 8000 * seconds;
				w.Write("RIFF".ToCharArray()); w.Write(36 + data); w.Write("WAVEfmt ".ToCharArray());
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(data); w.Write(Enumerable.Repeat((byte)128, data).ToArray());
			}
			return path;
		}

		private static Guid NewReel(IDatabase db, Guid player, string name, int fromS)
		{
			var bid = Guid.NewGuid();
			db.Bundles.InsertReel(bid, name);
			db.Designs.Insert(new DesignData { DesignID = Guid.NewGuid(), BundleID = bid, URN = Guid.NewGuid().ToString(), DurationMs = 10000, TrackName = name });
			db.Reels.Insert(new ReelRecordData { ReelRecordID = Guid.NewGuid(), BundleID = bid, PlayerID = player, Start = 1, End = 4000000000, StartTimeS = fromS, EndTimeS = fromS + 3600, Weekdays = 127, PlayOrder = 1, Min5Mask = 1 });
			return bid;
		}

		private static PointTreeNode Node(IDatabase db, Guid player) => new PointTreeNode(db.Players.GetAllPlayers().Single(p => p.PlayerID == player));

		// A reel opened from a file is added to the plan with the form's times (Apply), then the chosen row is
		// edited (Save); the edited reel stays in the player's reel zone, where "Выбрать ролики" looks for it.
		[Fact]
		public void Reel_FromFile_ApplyThenSave_WritesScheduleRow()
		{
			using (var db = Use())
			{
				var player = NewPlayer(db);
				var widget = Open(player);
				var file = WavFile("Акция", 2);
				var dialogs = AnswerDialogs(() =>
				{
					widget.GetType().GetMethod("RegisterReelFromFile", Private).Invoke(widget, new object[] { file });
					Type(widget, "TimeBeginEntry", "08:30");
					Type(widget, "TimeEndEntry", "12:00");
					Run(widget, "applyAction");
				});
				Assert.Empty(dialogs);
				var row = db.Reels.GetReelRecordsByPlayer(player).Single();
				Assert.Equal(new object[] { Path.GetFileName(file), 2000L, 8 * 3600 + 1800, 12 * 3600 }, new object[] { row.Name, row.DurationMs, row.StartTimeS, row.EndTimeS });

				dialogs = AnswerDialogs(() =>
				{
					Type(widget, "TimeEndEntry", "13:15");
					Run(widget, "saveAction");
				});
				Assert.Empty(dialogs);
				Assert.Equal(13 * 3600 + 900, db.Reels.GetReelRecordsByPlayer(player).Single().EndTimeS);
				Assert.Contains(db.Bundles.GetReelsByZone(ReelZone(db, player)), b => b.BundleID == row.BundleID);
			}
		}

		/// <summary>Runs a ReelWidget handler that opens the track chooser, then "adds" the given mediabase tracks in it.</summary>
		private static void ChooseTracks(ReelWidget widget, string handler, params TrackInfo[] tracks)
		{
			widget.GetType().GetMethod(handler, Private).Invoke(widget, new object[] { null, EventArgs.Empty });
			var chooser = Window.ListToplevels().OfType<TrackChooser>().First(c => c.Visible);
			// As a user does, the chooser's search is let finish first.
			WaitFor(() => Get<List<TrackInfo>>(chooser, "_allTracks").Count > 0 && !Get<bool>(chooser, "_isUpdating"));
			chooser.SelectedTracks = tracks.ToList();
			chooser.GetType().GetMethod("RaiseTracksAdd", Private).Invoke(chooser, new object[] { EventArgs.Empty });
		}

		private static void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
			{
				Pump();
				System.Threading.Thread.Sleep(50);
			}
			Pump();
		}

		// Reels chosen in the mediabase join the list (kept until Apply); "Обновить файл" points a reel at another
		// mediabase track: its file, duration and checksum, and the reel takes the track's name.
		[Fact]
		public void Reel_FromMediabase_AddedThenFileRefreshed()
		{
			var enableMediabase = AppCms.GetProperty("EnableMediabase");
			using (var db = Use())
			{
				var mediabase = new MediaBaseClient("http://127.0.0.1:18081");
				TrackInfo sale = mediabase.GetTrack(new Guid("0b6f6a0e-1c2d-4e5f-8a9b-000000000011")),
					collection = mediabase.GetTrack(new Guid("0b6f6a0e-1c2d-4e5f-8a9b-000000000012"));
				try
				{
					enableMediabase.SetValue(null, true);
					AppCms.GetField("_mbClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, mediabase);
					var player = NewPlayer(db);
					var widget = Open(player);
					var list = Get<TreeView>(widget, "ReelsTreeView");
					ChooseTracks(widget, "OnSelectReelFormMediabaseActivated", sale, collection);
					WaitFor(() => list.Model.IterNChildren() == 2);
					Assert.Equal(2, list.Model.IterNChildren());

					TreeIter first;
					list.Model.GetIterFirst(out first);
					list.SetCursor(list.Model.GetPath(first), list.Columns[0], false);
					Pump();
					Assert.Empty(AnswerDialogs(() => Run(widget, "applyAction")));
					var bundle = db.Reels.GetReelRecordsByPlayer(player).Single().BundleID;

					ChooseTracks(widget, "OnReAssignActionActivated", sale);
					WaitFor(() => db.Bundles.GetBundle(bundle).Name == sale.FileName);
					var design = db.Designs.GetDesignsByBundle(bundle).Single();
					Assert.Equal(new object[] { sale.Id.ToString(), 20000L, sale.Md5 }, new object[] { design.URN, (long)design.DurationMs, design.Checksum });
				}
				finally
				{
					enableMediabase.SetValue(null, false);
				}
			}
		}

		// A time typed half way fails nothing; a mistyped time is reported (not as a lost connection that ends
		// the program) and nothing is written, neither by Save nor by Apply.
		[Fact]
		public void Reel_MistypedTime_ReportedAndNothingWritten()
		{
			var errors = new List<object>();
			GLib.UnhandledExceptionHandler keepRunning = a => { errors.Add(a.ExceptionObject); a.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += keepRunning;
			try
			{
				using (var db = Use())
				{
					var player = NewPlayer(db);
					NewReel(db, player, "Скидки", 9 * 3600);
					var widget = Open(player);
					var dialogs = AnswerDialogs(() =>
					{
						Type(widget, "TimeEndEntry", "2:");
						Type(widget, "TimeBeginEntry", "1");
						Type(widget, "TimeBeginEntry", "1:");
						Run(widget, "saveAction");
						// The failed Save keeps the form as typed, mistake included.
						Run(widget, "applyAction");
					});
					Assert.Empty(errors);
					Assert.Equal(2, dialogs.Count);
					Assert.All(dialogs, text => Assert.DoesNotContain("Ошибка подключения", text));
					Assert.Equal(9 * 3600, db.Reels.GetReelRecordsByPlayer(player).Single().StartTimeS);
				}
			}
			finally
			{
				GLib.ExceptionManager.UnhandledException -= keepRunning;
			}
		}

		// A client's request for the player is listed (from the mediabase), its schedule shown, and Apply puts
		// the chosen schedule row into the player's plan.
		[Fact]
		public void Request_ListedAndItsScheduleApplied()
		{
			var enableClients = AppCms.GetProperty("EnableClients");
			var enableMediabase = AppCms.GetProperty("EnableMediabase");
			using (var db = Use())
			{
				var player = NewPlayer(db);
				Guid client = Guid.NewGuid(), request = Guid.NewGuid();
				db.Clients.InsertClient(new ClientData { ClientID = client, DisplayName = "Кофейня" });
				TestDb.Scalar("INSERT INTO requests (RequestID, URI, Name, ClientID) VALUES (@p0, '0b6f6a0e-1c2d-4e5f-8a9b-000000000012', 'Коллекция для кофейни', @p1)", request.ToString(), client.ToString());
				TestDb.Scalar("INSERT INTO requestsplayers (RequestID, PlayerID) VALUES (@p0, @p1)", request.ToString(), player.ToString());
				TestDb.Scalar("INSERT INTO requestsreels (RequestReelID, RequestID, Start, End, StartTimeS, EndTimeS, WeekDays, Min5Mask) VALUES (UUID(), @p0, 1, 4000000000, 28800, 43200, 31, 1)", request.ToString());
				try
				{
					enableClients.SetValue(null, true);
					enableMediabase.SetValue(null, true);
					AppCms.GetField("_mbClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MediaBaseClient("http://127.0.0.1:18081"));
					AppCms.GetField("_cm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new ClientsManager());

					var widget = Open(player);
					var requests = Get<TreeView>(widget, "ReqsTreeView");
					TreeIter first;
					Assert.True(requests.Model.GetIterFirst(out first));
					Assert.Equal(1, requests.Model.IterNChildren());
					requests.SetCursor(requests.Model.GetPath(first), requests.Columns[0], false);
					Pump();
					Assert.Equal(1, Get<TreeView>(widget, "ScheduleTable").Model.IterNChildren());

					Assert.Empty(AnswerDialogs(() => Run(widget, "applyAction")));
					var row = db.Reels.GetReelRecordsByPlayer(player).Single();
					Assert.Equal(new object[] { 28800, 43200, 31, 30000L }, new object[] { row.StartTimeS, row.EndTimeS, row.Weekdays, row.DurationMs });
				}
				finally
				{
					enableClients.SetValue(null, false);
					enableMediabase.SetValue(null, false);
					AppCms.GetField("_rm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				}
			}
		}

		// "Выбрать ролики" lists the source's reels that are not archived, all ticked; pasting that choice on a
		// group gives it to every player below (again: no second copy), the source keeps its own, and the reel tab
		// opened before the paste shows the reels on Refresh.
		[Fact]
		public void PasteReels_ChosenBundlesToEveryPlayerOfGroup()
		{
			using (var db = Use())
			{
				Guid source = NewPlayer(db), first = NewPlayer(db), second = NewPlayer(db);
				var kept = NewReel(db, source, "Приветствие", 9 * 3600);
				var archived = NewReel(db, source, "Старая акция", 10 * 3600);
				db.Bundles.UpdateArchive(archived, true);

				var select = new BundleSelectWindow(ReelZone(db, source));
				Assert.Equal(new[] { kept }, select.Selected.ToArray());
				select.Destroy();

				var group = new PointTreeNode(Guid.NewGuid(), null, "Кофейни");
				Node(db, first).Parent = group;
				Node(db, second).Parent = group;
				var widget = Open(first);
				group.LoadReelsFromByBundle(Node(db, source), new List<Guid> { kept });
				group.LoadReelsFromByBundle(Node(db, source), new List<Guid> { kept });

				foreach (var player in new[] { first, second })
					Assert.Equal(new[] { kept }, db.Reels.GetReelRecordsByPlayer(player).Select(r => r.BundleID).ToArray());
				Assert.Equal(2, db.Reels.GetReelRecordsByPlayer(source).Count());
				Run(widget, "refreshAction");
				Assert.Equal(1, Get<TreeView>(widget, "ReelsTreeView").Model.IterNChildren());
			}
		}

		// Pasting the music schedule replaces the target's programme with a copy of the source's (with its
		// reels), and queues the target for generation; "Перегенерировать программу" on a group queues every player.
		[Fact]
		public void PasteMusic_ReplacesProgrammeAndQueuesGeneration()
		{
			using (var db = Use())
			{
				Guid source = NewPlayer(db), target = NewPlayer(db), other = NewPlayer(db), music = Guid.NewGuid(), old = Guid.NewGuid();
				db.Bundles.Insert(music, "Утро");
				db.Bundles.Insert(old, "Прошлое");
				var reel = NewReel(db, source, "Джингл", 0);
				var playlist = new PlaylistData { PlaylistID = Guid.NewGuid(), PlayerID = source, BundleID = music, Start = 1, End = 4000000000, StartTimeS = 28800, EndTimeS = 50400, WeekDays = DaysOfTheWeek.All, Percent = 100 };
				db.PlaylistExt.Update(playlist);
				db.PlaylistExt.Update(new PlaylistReelData { PlaylistReelRecordID = Guid.NewGuid(), PlaylistID = playlist.PlaylistID, BundleID = reel, StartSkip = 1, Skip = 3 });
				db.PlaylistExt.Update(new PlaylistData { PlaylistID = Guid.NewGuid(), PlayerID = target, BundleID = old, Start = 1, End = 4000000000, StartTimeS = 0, EndTimeS = 3600, WeekDays = DaysOfTheWeek.All, Percent = 100 });

				// MainWindow's handlers use no state of the window: they run on a bare instance.
				var window = FormatterServices.GetUninitializedObject(typeof(MainWindow));
				typeof(MainWindow).GetMethod("PasteBgMusic", Private).Invoke(window, new object[] { source, Node(db, target) });

				var copy = db.PlaylistExt.GetPlaylistByPlayer(target).Single();
				Assert.Equal(new object[] { music, 28800, 50400 }, new object[] { copy.BundleID, copy.StartTimeS, copy.EndTimeS });
				Assert.NotEqual(playlist.PlaylistID, copy.PlaylistID);
				Assert.Equal(new[] { reel }, db.PlaylistExt.GetReelsByPlayer(target).Select(r => r.BundleID).ToArray());
				Assert.Single(db.PlaylistExt.GetPlaylistByPlayer(source));
				Assert.Equal(1L, TestDb.Scalar("SELECT COUNT(*) FROM playlisttask WHERE PlayerID=@p0", target.ToString()));

				var group = new PointTreeNode(Guid.NewGuid(), null, "Группа");
				Node(db, target).Parent = group;
				Node(db, other).Parent = group;
				typeof(MainWindow).GetMethod("GeneratePlaylistForNode", Private).Invoke(window, new object[] { group });
				Assert.Equal(2L, TestDb.Scalar("SELECT COUNT(DISTINCT PlayerID) FROM playlisttask WHERE PlayerID IN (@p0, @p1)", target.ToString(), other.ToString()));
			}
		}
	}
}
