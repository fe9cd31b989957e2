using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CMSMySQLLayer;
using DbLayer.DTO;
using DbLayer.DTO.Playlists;
using EventHandlerExtensions;
using Gtk;
using MediaBase.Core;
using MediaBaseCommander;
using TorroRen.CMS;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024 "Плейлисты" tab, the mediabase commander and the track preview, as the
	/// console joins them: the PlaylistWidget over AppCMS's database, playlist manager and mediabase client, under
	/// Xvfb (DISPLAY), with the MediaBase stand-in on 127.0.0.1:18081 and the stand-in player of stubs/player.
	/// </summary>
	public class PlaylistsTests
	{
		private const string MediaServerUri = "http://127.0.0.1:18081";
		private static readonly Guid Summer = new Guid("0b6f6a0e-1c2d-4e5f-8a9b-000000000001");
		private static readonly Guid Coffee = new Guid("0b6f6a0e-1c2d-4e5f-8a9b-000000000002");   // Jazz
		private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		private static object Call(object target, string method, params object[] args)
		{
			return target.GetType().GetMethod(method, Private).Invoke(target, args);
		}

		private static T Field<T>(object target, string name)
		{
			return (T)target.GetType().GetField(name, Private).GetValue(target);
		}

		/// <summary>The console's state after login, as AppCMS holds it, and its playlists tab.</summary>
		private static PlaylistWidget NewPlaylistsTab(Database db)
		{
			Application.Init();
			var app = typeof(PlaylistWidget).Assembly.GetType("TorroRen.CMS.AppCMS");
			app.GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, db);
			app.GetProperty("EnableMediabase").SetValue(null, true);
			app.GetField("_mbClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new MediaBaseClient(MediaServerUri));
			app.GetField("_bm", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new BundleManager());
			return new PlaylistWidget();
		}

		private static TreeIter Row(PlaylistWidget tab, Guid bundleId)
		{
			var store = (TreeStore)Field<TreeView>(tab, "PlaylistTree").Model;
			TreeIter found = TreeIter.Zero;
			store.Foreach((m, p, it) =>
			{
				var node = m.GetValue(it, 0) as BundleTreeNode;
				if (node == null || node.BundleID != bundleId)
					return false;
				found = it;
				return true;
			});
			return found;
		}

		private static string[] TrackRows(PlaylistWidget tab, TreeIter bundle)
		{
			var store = (TreeStore)Field<TreeView>(tab, "PlaylistTree").Model;
			return Enumerable.Range(0, store.IterNChildren(bundle))
				.Select(i => { TreeIter child; store.IterNthChild(out child, bundle, i); return ((DesignTreeNode)store.GetValue(child, 0)).DesignData.URN; })
				.ToArray();
		}

		private static string[] StoredTracks(Database db, Guid bundleId)
		{
			return db.Designs.GetDesignsByBundle(bundleId).OrderBy(d => d.BundleOrder).Select(d => d.BundleOrder + ":" + d.URN).ToArray();
		}

		/// <summary>A short WAV under a "mediadata" folder, as the console's track files are kept.</summary>
		private static Uri TrackFile(string folder, string name)
		{
			var dir = Path.Combine(Path.GetTempPath(), "mediadata", folder);
			Directory.CreateDirectory(dir);
			var path = Path.Combine(dir, name);
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				int samples = 8000;
				writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples); writer.Write("WAVEfmt ".ToCharArray());
				writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(8000);
				writer.Write((short)1); writer.Write((short)8); writer.Write("data".ToCharArray()); writer.Write(samples);
				writer.Write(Enumerable.Range(0, samples).Select(i => (byte)(128 + 60 * Math.Sin(i / 10.0))).ToArray());
			}
			return new Uri(path);
		}

		// A playlist added on the tab gets files added from the chooser, one and then two at once; the database
		// keeps them in the order the tab shows, and the playlist is known to the playlist manager.
		[Fact]
		public void Playlist_AddedAndFilledFromFiles_StoredInShownOrder()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var tab = NewPlaylistsTab(db);
				var tree = Field<TreeView>(tab, "PlaylistTree");
				Call(tab, "AddPlaylist");
				TreeModel model;
				TreeIter iter;
				tree.Selection.GetSelected(out model, out iter);
				var bundleId = ((BundleTreeNode)model.GetValue(iter, 0)).BundleID;
				Assert.Equal("Плейлист", db.Bundles.GetBundle(bundleId).Name);

				// "Добавить из файлов": the chooser is shown the folder of the files (one folder each call), and once it
				// has read it, all its files are selected and accepted.
				void AddFromFiles(params Uri[] files)
				{
					string dir = Path.GetDirectoryName(files[0].LocalPath);
					GLib.Timeout.Add(100, () =>
					{
						var chooser = Window.ListToplevels().OfType<FileChooserDialog>().FirstOrDefault(w => w.Visible);
						if (chooser == null)
							return true;
						if (chooser.CurrentFolder != dir)
							chooser.SetCurrentFolder(dir);
						chooser.SelectAll();
						// The file list keeps the focus, as after a user's click on the files.
						var list = Widgets.Descendants(chooser).OfType<TreeView>().FirstOrDefault(t => t.Selection.CountSelectedRows() > 0);
						list?.GrabFocus();
						if (chooser.Filename == null)
							return true;
						chooser.Respond(ResponseType.Accept);
						return false;
					});
					Call(tab, "AddTracksFromFiles");
				}
				string folder = Guid.NewGuid().ToString("N");
				AddFromFiles(TrackFile(folder, "утро.wav"));
				tree.Selection.SelectIter(Row(tab, bundleId));
				folder = Guid.NewGuid().ToString("N");
				AddFromFiles(TrackFile(folder, "вечер.wav"), TrackFile(folder, "ночь.wav"));

				var shown = TrackRows(tab, Row(tab, bundleId));
				Assert.Equal(3, shown.Length);
				Assert.Equal(shown.Select((urn, i) => i + ":" + urn), StoredTracks(db, bundleId));
				var manager = (BundleManager)typeof(PlaylistWidget).Assembly.GetType("TorroRen.CMS.AppCMS")
					.GetField("_bm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				Assert.Same(manager.GetBundleByID(bundleId), model.GetValue(Row(tab, bundleId), 0));
			}
		}

		// Deleting a track removes it from the database and selects the next track; a typed duration is
		// stored, text that is no duration changes nothing; a track that cannot be downloaded is not added.
		[Fact]
		public void Track_DeletedAndDurationEdited()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var tab = NewPlaylistsTab(db);
				var tree = Field<TreeView>(tab, "PlaylistTree");
				Call(tab, "AddPlaylist");
				TreeModel model;
				TreeIter bundle;
				tree.Selection.GetSelected(out model, out bundle);
				var bundleId = ((BundleTreeNode)model.GetValue(bundle, 0)).BundleID;
				string folder = Guid.NewGuid().ToString("N");
				foreach (var name in new[] { "a.wav", "b.wav", "c.wav" })
				{
					tree.Selection.SelectIter(Row(tab, bundleId));
					Call(tab, "ProcessGetUri", null, tree, TrackFile(folder, name));
				}
				var store = (TreeStore)model;
				bundle = Row(tab, bundleId);
				var shown = TrackRows(tab, bundle);

				TreeIter first;
				store.IterNthChild(out first, bundle, 0);
				tree.Selection.SelectIter(first);
				Call(tab, "DeletePlaylistItem");
				Assert.Equal(shown.Skip(1), db.Designs.GetDesignsByBundle(bundleId).OrderBy(d => d.BundleOrder).Select(d => d.URN));
				TreeIter selected;
				tree.Selection.GetSelected(out selected);
				Assert.Equal(shown[1], ((DesignTreeNode)store.GetValue(selected, 0)).DesignData.URN);

				string path = store.GetPath(selected).ToString();
				Call(tab, "OnDurationEdited", null, new EditedArgs { Args = new object[] { path, "00:01:30" } });
				Call(tab, "OnDurationEdited", null, new EditedArgs { Args = new object[] { path, "полторы минуты" } });
				Assert.Equal(90000, db.Designs.GetDesignsByBundle(bundleId).Single(d => d.URN == shown[1]).DurationMs);

				// A track from a web address that cannot be fetched adds nothing.
				tree.Selection.SelectIter(Row(tab, bundleId));
				try { Call(tab, "ProcessGetUri", null, tree, new Uri(MediaServerUri + "/mediadata/" + Guid.NewGuid() + ".wav")); }
				catch (TargetInvocationException) { }
				Assert.Equal(2, db.Designs.GetDesignsByBundle(bundleId).Count());
			}
		}

		// "Перегенерировать программу" queues a new programme for the players ticked in the selector only.
		[Fact]
		public void Regenerate_QueuesTickedPlayersOnly()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Guid bundleId = Guid.NewGuid(), morning = Guid.NewGuid(), evening = Guid.NewGuid();
				db.Bundles.Insert(bundleId, "Кафе");
				foreach (var player in new[] { morning, evening })
				{
					db.Players.InsertNewPlayer(player, "1.0", "HW-" + player, "MAC-" + player);
					db.Players.UpdatePlayerName(player, player == morning ? "Утро" : "Вечер");
					db.PlaylistExt.Update(new PlaylistData { PlaylistID = Guid.NewGuid(), PlayerID = player, BundleID = bundleId, Percent = 100, WeekDays = DaysOfTheWeek.All });
				}
				var tab = NewPlaylistsTab(db);
				Field<TreeView>(tab, "PlaylistTree").Selection.SelectIter(Row(tab, bundleId));

				Call(tab, "ShowRegeneratePlaylistDialog");
				while (Application.EventsPending())
					Application.RunIteration();
				var selector = Window.ListToplevels().OfType<PlayersSelector.View>().Last();
				Assert.Equal(new[] { "Вечер", "Утро" }, selector.Players.Select(p => p.Name).OrderBy(n => n));
				selector.Players.Single(p => p.Name == "Утро").Checked = true;
				Field<Button>(selector, "buttonOk").Click();

				Assert.Equal(1L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM playlisttask WHERE PlayerID = @p0", morning.ToString())));
				Assert.Equal(0L, Convert.ToInt64(TestDb.Scalar("SELECT COUNT(*) FROM playlisttask WHERE PlayerID = @p0", evening.ToString())));
			}
		}

		// The commander finds every track with an empty filter, a genre narrows the search and
		// "Clear" empties the filter again; a ticked track is added to the playlist, and activating a found track
		// starts the stand-in player on its address.
		[Fact]
		public void Commander_SearchesAddsAndPreviews()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Application.Init();
				var bundleId = Guid.NewGuid();
				db.Bundles.Insert(bundleId, "Джаз");
				var model = MediaBaseCommanderModelCreator.GetModel(new Guid[0], bundleId, db, new MediaBaseClient(MediaServerUri));
				var view = new MediaBaseCommanderView("Джаз");
				string root = Path.GetDirectoryName(new Uri(typeof(PlaylistsTests).Assembly.CodeBase).LocalPath);
				while (!Directory.Exists(Path.Combine(root, "stubs")))
					root = Path.GetDirectoryName(root);
				new MediaBaseCommanderPresenter(model, view, MediaServerUri + "/mediadata", Path.Combine(root, "stubs", "player", "player.py"));
				try
				{
					Call(view, "OnButtonSearchClicked", null, EventArgs.Empty);
					Assert.Equal(11, view.FilterTracks.Count);
					Assert.DoesNotContain(view.FilterTracks, t => t.Genre == "Ролик");

					var genre = Field<ComboBoxEntry>(view, "comboTrackGenre");
					genre.Entry.Text = "Jazz";
					Call(view, "OnButtonSearchClicked", null, EventArgs.Empty);
					Assert.Equal(2, view.FilterTracks.Count);
					genre.Entry.Text = "Нет такого жанра";
					Call(view, "OnButtonSearchClicked", null, EventArgs.Empty);
					Assert.Empty(view.FilterTracks);
					Call(view, "OnButtonClearClicked", null, EventArgs.Empty);
					Assert.Equal("", genre.Entry.Text);
					Call(view, "OnButtonSearchClicked", null, EventArgs.Empty);
					Assert.Equal(11, view.FilterTracks.Count);

					view.FilterTracks.Single(t => t.Id == Coffee).Checked = true;
					Call(view, "OnBtnAddClicked", null, EventArgs.Empty);
					Assert.Equal(new[] { Coffee.ToString() }, db.Designs.GetDesignsByBundle(bundleId).Select(d => d.URN));

					var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-player.log");
					Environment.SetEnvironmentVariable("TORROREN_PLAYER_LOG", log);
					var tracks = Field<TreeView>(view, "treeTracksView");
					tracks.ActivateRow(new TreePath("0"), tracks.Columns[0]);
					for (int i = 0; i < 50 && !File.Exists(log); i++)
						Thread.Sleep(200);
					var line = File.ReadAllText(log);
					Assert.Contains(" OK 8044 " + MediaServerUri + "/mediadata/", line);
					Assert.Contains(view.FilterTracks, t => line.TrimEnd().EndsWith(t.Id.ToString()));
				}
				finally
				{
					Environment.SetEnvironmentVariable("TORROREN_PLAYER_LOG", null);
					view.Destroy();
				}
			}
		}

		/// <summary>The commander on a new playlist, as the playlists tab opens it, with every track found.</summary>
		private static MediaBaseCommanderView OpenCommander(Database db, Guid bundleId)
		{
			Application.Init();
			db.Bundles.Insert(bundleId, "Вечер");
			var model = MediaBaseCommanderModelCreator.GetModel(new Guid[0], bundleId, db, new MediaBaseClient(MediaServerUri));
			var view = new MediaBaseCommanderView("Вечер");
			new MediaBaseCommanderPresenter(model, view, MediaServerUri + "/mediadata", "player");
			Call(view, "OnButtonSearchClicked", null, EventArgs.Empty);
			return view;
		}

		// In the playlist filtered by its quick search, the tick of a shown row ticks that track, and "Удалить"
		// takes the ticked track out of the playlist and its designs; a ticked found track whose selected row
		// the quick search hides breaks nothing.
		[Fact]
		public void Commander_TickedTracksRemovedFromFilteredPlaylist()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var bundleId = Guid.NewGuid();
				var view = OpenCommander(db, bundleId);
				var errors = new System.Collections.Generic.List<object>();
				GLib.UnhandledExceptionHandler record = a => { errors.Add(a.ExceptionObject); a.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += record;
				try
				{
					foreach (var track in view.FilterTracks.Where(t => t.Id == Summer || t.Id == Coffee))
						track.Checked = true;
					Call(view, "OnBtnAddClicked", null, EventArgs.Empty);
					Assert.Equal(new[] { Coffee, Summer }, view.PlaylistTracks.Select(t => t.Id));

					Field<Entry>(view, "entryPlaylistFilter").Text = "Летний";
					var toggle = Field<TreeView>(view, "treePlaylistView").Columns.Single(c => c.Title == "Выбран").CellRenderers.OfType<CellRendererToggle>().Single();
					GLib.Signal.Emit(toggle, "toggled", "0");
					Assert.Equal(new[] { Summer }, view.PlaylistTracks.Where(t => t.Checked).Select(t => t.Id));
					Call(view, "OnBtnDeleteClicked", null, EventArgs.Empty);
					Assert.Equal(new[] { Coffee }, view.PlaylistTracks.Select(t => t.Id));
					Assert.Equal(new[] { Coffee.ToString() }, db.Designs.GetDesignsByBundle(bundleId).Select(d => d.URN));

					view.FilterTracks.First(t => t.Id == Coffee).Checked = true;
					var tracks = Field<TreeView>(view, "treeTracksView");
					tracks.Selection.SelectPath(new TreePath("0"));
					Field<Entry>(view, "entryTrackFilter").Text = "Skyline";
					Assert.Empty(errors);
				}
				finally
				{
					GLib.ExceptionManager.UnhandledException -= record;
					view.Destroy();
				}
			}
		}

		// A column dragged to another place in the found tracks stays there as it is (that view is not built
		// again), takes that place in the playlist too, and the order is what the commander keeps.
		[Fact]
		public void Commander_ColumnMovedInTracksFollowedByPlaylist()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				var view = OpenCommander(db, Guid.NewGuid());
				// The default layout, as when none was saved.
				view.Columns = ColumnDataCore.ColumnsCreator.CreateColumns();
				var tracks = Field<TreeView>(view, "treeTracksView");
				var playlist = Field<TreeView>(view, "treePlaylistView");
				try
				{
					var moved = tracks.Columns[2];
					tracks.MoveColumnAfter(moved, tracks.Columns[0]);
					Assert.Same(moved, tracks.Columns[1]);
					Assert.Equal(1, view.Columns.Single(c => c.DisplayName == moved.Title).Index);
					Assert.Equal(tracks.Columns.Select(c => c.Title), playlist.Columns.Select(c => c.Title));
				}
				finally
				{
					tracks.MoveColumnAfter(tracks.Columns[1], tracks.Columns[2]);
					view.Destroy();
				}
			}
		}

		// A column hidden in the commander's settings and shown again gets a place of its own, so it can
		// be sorted like the others.
		[Fact]
		public void CommanderSettings_ColumnShownAgainGetsOwnPlace()
		{
			Application.Init();
			var settings = new MediabaseCommanderSettingsModel();
			var view = new MediaBaseCommanderSettingsView();
			try
			{
				new MediaBaseCommanderSettingsPresenter(settings, view);
				void Raise(string name, string column) =>
					((Delegate)typeof(MediaBaseCommanderSettingsView).GetField(name, Private).GetValue(view)).DynamicInvoke(view, new EventArgs<string>(column));
				Raise("ShownColumnRemoved", "ID");
				var id = settings.Columns.Single(c => c.DisplayName == "ID");
				Assert.True(id.Ignored);
				Raise("ShownColumnAdded", "ID");
				Assert.False(id.Ignored);
				Assert.True(id.Index >= 0);
				Assert.Equal(settings.Columns.Count, settings.Columns.Select(c => c.Index).Distinct().Count());
			}
			finally
			{
				view.Destroy();
			}
		}

		// The history of a playlist that also holds a track added from a file shows its mediabase tracks:
		// one deleted, one added.
		[Fact]
		public void History_OfPlaylistWithFileTracks()
		{
			TestDb.SignIn("SuperAdmin");
			using (var db = TestDb.Open())
			{
				Application.Init();
				var mb = new MediaBaseClient(MediaServerUri);
				var bundleId = Guid.NewGuid();
				db.Bundles.Insert(bundleId, "Смешанный");
				DesignUtils.DesignUtils.CheckAndCreateDesign(db, TrackFile(Guid.NewGuid().ToString("N"), "джингл.wav"), bundleId);
				DesignUtils.DesignUtils.CheckAndCreateDesign(db, mb.GetTrack(Coffee), bundleId);
				db.Designs.DeleteSingleDesignByUrn(bundleId, Coffee);
				DesignUtils.DesignUtils.CheckAndCreateDesign(db, mb.GetTrack(Summer), bundleId);

				var history = new PlaylistHistory.PlaylistHistoryCore(bundleId, db, mb);
				Assert.Equal(new[] { Summer, Coffee }, history.History.Keys.OrderBy(k => k));
				Assert.True(history.WasDeleted(Coffee));
				Assert.True(history.WasAdded(Summer));
				var viewer = new PlaylistHistoryViewer.PlaylistHistoryViewer(history, "Смешанный");
				Assert.Equal(2, Field<ListStore>(viewer, "_historyStore").IterNChildren());
				viewer.Destroy();
			}
		}
	}
}
