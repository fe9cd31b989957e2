using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using Gtk;
using TorroRen.CMS;
using Xunit;

namespace TorroRen.Tests
{
	/// <summary>
	/// 024: the jobs of the main window (tree and filters; groups, players, trash and move; wizards), the clients tab
	/// and the journal, driven under Xvfb (DISPLAY) against the test database. Modal dialogs are answered
	/// from a GLib timeout while the program's own Run() waits.
	/// </summary>
	public class MainWindowJobsTests : IDisposable
	{
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		private static readonly Type App = typeof(MainWindow).Assembly.GetType("TorroRen.CMS.AppCMS");

		private static Exception failure;

		/// <summary>Answers still waiting for a window when a test ends; they must not answer the next test's windows.</summary>
		private static readonly List<uint> pending = new List<uint>();

		public void Dispose()
		{
			foreach (var id in pending)
				GLib.Source.Remove(id);
			pending.Clear();
		}

		private static T F<T>(object o, string name) => (T)o.GetType().GetField(name, Any).GetValue(o);

		/// <summary>Runs a handler as GTK does; an exception of a signal handler inside it fails the test.</summary>
		private static void Call(object o, string name)
		{
			failure = null;
			Answer<MessageDialog>(d => { failure = failure ?? new Exception(d.Text); d.Respond(ResponseType.Close); },
				d => d.MessageType == MessageType.Error);
			o.GetType().GetMethod(name, Any).Invoke(o, new object[] { null, EventArgs.Empty });
			if (failure != null)
				throw failure;
		}

		private static object Db(string sql, params object[] args) => TestDb.Scalar(sql, args);

		private static string S(string sql, params object[] args) => Convert.ToString(TestDb.Scalar(sql, args));

		/// <summary>The services AppCMS.Main starts, on the test database, with the clients feature on.</summary>
		private static CMSMySQLLayer.Database Start()
		{
			Application.Init();
			GLib.ExceptionManager.UnhandledException -= Caught;
			GLib.ExceptionManager.UnhandledException += Caught;
			TestDb.SignIn("SuperAdmin");
			var db = TestDb.Open();
			App.GetField("_db", Any).SetValue(null, db);
			App.GetField("_bm", Any).SetValue(null, new BundleManager());
			App.GetField("_cm", Any).SetValue(null, new ClientsManager());
			App.GetProperty("EnableClients", Any).SetValue(null, true);
			return db;
		}

		private static void Caught(GLib.UnhandledExceptionArgs args)
		{
			failure = failure ?? (Exception)args.ExceptionObject;
			args.ExitApplication = false;
		}

		private static MainWindow Main()
		{
			// MainWindow puts the entry assembly's version in its title; the test host's domain has none, so a
			// do-nothing exe is run in it first (AppDomain.ExecuteAssembly makes it the entry assembly).
			if (Assembly.GetEntryAssembly() == null)
			{
				var dir = System.IO.Path.GetTempPath();
				var file = "entry-" + Guid.NewGuid().ToString("N") + ".exe";
				var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("CmsTestEntry"), System.Reflection.Emit.AssemblyBuilderAccess.Save, dir);
				var tb = ab.DefineDynamicModule("CmsTestEntry", file).DefineType("Entry");
				var main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
				main.GetILGenerator().Emit(System.Reflection.Emit.OpCodes.Ret);
				tb.CreateType();
				ab.SetEntryPoint(main);
				ab.Save(file);
				AppDomain.CurrentDomain.ExecuteAssembly(System.IO.Path.Combine(dir, file));
				System.IO.File.Delete(System.IO.Path.Combine(dir, file));
			}
			var w = new MainWindow();
			App.GetField("_mainWin", Any).SetValue(null, w);
			return w;
		}

		/// <summary>Acts on the next window of type T that shows up while the program waits in a modal Run().</summary>
		private static void Answer<T>(Action<T> act, Func<T, bool> when = null) where T : Window
		{
			int tries = 0;
			uint id = 0;
			id = GLib.Timeout.Add(50, () =>
			{
				var w = Window.ListToplevels().OfType<T>()
					.FirstOrDefault(x => x.Visible && !x.Data.ContainsKey("answered") && (when == null || when(x)));
				if (w == null && ++tries < 200)
					return true;
				pending.Remove(id);
				if (w == null)
					return false;
				w.Data["answered"] = true;
				try
				{
					act(w);
				}
				catch (Exception e)
				{
					failure = failure ?? e;
				}
				return false;
			});
			pending.Add(id);
		}

		private static void NameDialog(string text) => Answer<Dialog>(d =>
		{
			d.VBox.Children.OfType<Entry>().First().Text = text;
			d.Respond(ResponseType.Ok);
		});

		private static ClientsManager Cm() => (ClientsManager)App.GetProperty("Cm", Any).GetValue(null);

		/// <summary>The first row of a list whose column holds the value.</summary>
		private static TreeIter Find(TreeModel model, int column, object value)
		{
			TreeIter iter;
			model.GetIterFirst(out iter);
			while (!Equals(model.GetValue(iter, column), value))
				model.IterNext(ref iter);
			return iter;
		}

		/// <summary>Column 0 of every row of a list or tree model.</summary>
		private static IEnumerable<T> Rows<T>(TreeModel model)
		{
			var rows = new List<T>();
			model.Foreach((m, p, i) => { rows.Add((T)m.GetValue(i, 0)); return false; });
			return rows;
		}

		/// <summary>Picks the client in the next SelectClientDialog and presses OK.</summary>
		private static void PickClient(Guid client) => Answer<SelectClientDialog>(d =>
		{
			var list = F<TreeView>(d, "SelectClientTreeView");
			TreePath row = null;
			list.Model.Foreach((m, p, i) => { if ((Guid)m.GetValue(i, 1) == client) row = p.Copy(); return row != null; });
			list.Selection.SelectPath(row);
			F<Button>(d, "buttonOk").Click();
		});

		private static void Select(TreeView view, Func<PointTreeNode, bool> match)
		{
			TreePath found = null;
			view.Model.Foreach((m, p, i) => { if (match((PointTreeNode)m.GetValue(i, 0))) found = p.Copy(); return found != null; });
			view.ExpandToPath(found);
			view.SetCursor(found, null, false);
			view.Selection.SelectPath(found);
		}

		private static Guid Player(CMSMySQLLayer.Database db, string name, Guid group, Guid client, DateTime lastSeen)
		{
			var id = Guid.NewGuid();
			db.Players.InsertNewPlayer(id, "1.0", "HW", "MAC-" + name);
			db.Players.UpdatePlayerName(id, name);
			db.Players.MovePlayer(id, group, client);
			Db("UPDATE Players SET LastSeen = @p1 WHERE PlayerID = @p0", id.ToString(), lastSeen);
			return id;
		}

		private static string Suffix() => Guid.NewGuid().ToString("N").Substring(0, 6);

		// The tree shows groups with their players; the text filter (name, case-insensitive) and the status
		// filter keep a player only when it matches, with its group above it.
		[Fact]
		public void Tree_ShowsGroupsAndPlayers_FiltersByTextAndStatus()
		{
			var db = Start();
			var s = Suffix();
			Guid group = Guid.NewGuid(), client = Guid.NewGuid();
			db.PointsTree.Insert(group, Guid.Empty, "Кафе " + s, false);
			Player(db, "Онлайн " + s, group, client, DateTime.Now);
			Player(db, "Молчит " + s, group, client, DateTime.Now.AddMinutes(-30));
			var w = Main();
			var view = F<TreeView>(w, "PointsTreeView");
			Func<string[]> shown = () => Rows<PointTreeNode>(view.Model).Select(n => n.Name).Where(n => n.EndsWith(s)).ToArray();
			Assert.Equal(new[] { "Кафе " + s, "Молчит " + s, "Онлайн " + s }, shown());

			F<Entry>(w, "PlayerFilterEntry").Text = "онлайн " + s;
			Assert.Equal(new[] { "Кафе " + s, "Онлайн " + s }, shown());

			F<Entry>(w, "PlayerFilterEntry").Text = string.Empty;
			var warning = Activator.CreateInstance(typeof(MainWindow).Assembly.GetType("TorroRen.CMS.Filters.WarningFilter"));
			var args = typeof(MainWindow).Assembly.GetType("TorroRen.CMS.Filters.FilterEventArgs").GetConstructors()[0].Invoke(new[] { warning });
			typeof(MainWindow).GetMethod("FilterOnChanged", Any).Invoke(w, new[] { null, args });
			Assert.Equal(new[] { "Кафе " + s, "Молчит " + s }, shown());
			w.Destroy();
		}

		// A player is Ok when seen lately, Warning after 20 minutes, Error after a day, and flags an
		// expiring licence; a group is Error when any player is, Ok only when all are.
		[Fact]
		public void Status_FromLastContactAndExpiry_RollsUpToGroup()
		{
			long far = Hyena.DateTimeUtil.ToTimeT(DateTime.Today.AddYears(1));
			Func<DateTime, long, PointTreeNode> node = (seen, licence) => new PointTreeNode(new PlayerInfo
				{ PlayerID = Guid.NewGuid(), Name = "p", MAC = "", LicenseKey = "", LastSeen = seen, End = far, ExpireDate = licence });
			var ok = node(DateTime.Now.AddMinutes(-5), far);
			var warning = node(DateTime.Now.AddMinutes(-25), far);
			var error = node(DateTime.Now.AddDays(-2), far);
			var expiring = node(DateTime.Now, Hyena.DateTimeUtil.ToTimeT(DateTime.Today.AddDays(3)));
			Assert.Equal(NodeStatus.Status.Ok, ok.Status);
			Assert.Equal(NodeStatus.Status.Warning, warning.Status);
			Assert.Equal(NodeStatus.Status.Error, error.Status);
			Assert.Equal(NodeStatus.Status.Ok | NodeStatus.Status.LicenseExpiring, expiring.Status);

			var good = new PointTreeNode(Guid.NewGuid(), null, "g1");
			ok.Parent = good;
			expiring.Parent = good;
			var bad = new PointTreeNode(Guid.NewGuid(), null, "g2");
			warning.Parent = bad;
			error.Parent = bad;
			Assert.Equal(NodeStatus.Status.Ok | NodeStatus.Status.LicenseExpiring, good.Status);
			Assert.Equal(NodeStatus.Status.Error, bad.Status);
		}

		// A new top-level group appears in the tree at once; a player added to a group without a client
		// gets the client picked in SelectClientDialog and a ten-year licence; delete puts it in the trash, from
		// where it is restored.
		[Fact]
		public void Toolbar_AddGroupAndPlayer_DeleteToTrash_Restore()
		{
			var db = Start();
			var s = Suffix();
			Guid group = Guid.NewGuid(), client = Guid.NewGuid();
			db.PointsTree.Insert(group, Guid.Empty, "Группа " + s, false);
			db.PointsTree.Insert(Guid.NewGuid(), group, "Зал " + s, false);
			Cm().InsertClient(client, "Клиент " + s);
			var w = Main();
			var view = F<TreeView>(w, "PointsTreeView");
			Assert.NotNull(F<UIManager>(w, "UIManager").GetWidget("/toolbar1/undeleteAction"));

			NameDialog("Новая " + s);
			Call(w, "OnAddGroupActionActivated");
			Assert.Contains(Rows<PointTreeNode>(F<TreeStore>(w, "_pointsTree")), n => n.Name == "Новая " + s);
			Assert.Equal(Guid.Empty.ToString(), S("SELECT ParentID FROM pointstree WHERE Name = @p0", "Новая " + s));

			Select(view, n => n.PointId == group);
			PickClient(client);
			Call(w, "OnAddPlayerActionActivated");
			var player = new Guid(S("SELECT PlayerID FROM players WHERE PointsTreeID = @p0", group.ToString()));
			Assert.Equal(client.ToString(), S("SELECT ClientID FROM players WHERE PlayerID = @p0", player.ToString()));
			Assert.Equal(120, Convert.ToInt32(Db("SELECT LicensePeriodMonth FROM playerlicense WHERE PlayerID = @p0", player.ToString())));

			Select(view, n => n.PlayerId == player);
			Answer<MessageDialog>(d => d.Respond(ResponseType.Yes));
			Call(w, "OnRemovePlayerOrGroupActionActivated");
			Assert.Equal(0, Convert.ToInt32(Db("SELECT State FROM players WHERE PlayerID = @p0", player.ToString())));
			Assert.DoesNotContain(Rows<PointTreeNode>(view.Model), n => n.PlayerId == player);

			F<ToggleAction>(w, "undeleteAction").Active = true;
			Select(view, n => n.PlayerId == player);
			Answer<MessageDialog>(d => d.Respond(ResponseType.Yes));
			Call(w, "OnRestorePlayerActionActivated");
			Assert.Equal(1, Convert.ToInt32(Db("SELECT State FROM players WHERE PlayerID = @p0", player.ToString())));
			w.Destroy();
		}

		// On the root "Новые точки вещания" while it holds no player (as on a fresh database): the client is
		// picked in the dialog and the player is created in the root. The root is its own parent, so a lookup that
		// walks into its children never ends; a watchdog then ends the test run.
		[Fact]
		public void AddPlayer_OnRootWithoutPlayers_AsksClientAndCreatesPlayerInRoot()
		{
			var db = Start();
			var s = Suffix();
			Guid parking = Guid.NewGuid(), client = Guid.NewGuid();
			db.PointsTree.Insert(parking, Guid.Empty, "Стоянка " + s, false);
			Db("UPDATE players SET PointsTreeID = @p0 WHERE PointsTreeID = @p1", parking.ToString(), Guid.Empty.ToString());
			Cm().InsertClient(client, "Клиент " + s);
			var w = Main();
			Select(F<TreeView>(w, "PointsTreeView"), n => n.PointId == Guid.Empty && n.PlayerId == Guid.Empty);
			PickClient(client);
			using (new System.Threading.Timer(_ => { Console.Error.WriteLine("Добавить плеер on the root did not return within 30 s"); Environment.Exit(1); },
				null, 30000, System.Threading.Timeout.Infinite))
				Call(w, "OnAddPlayerActionActivated");
			Assert.Equal(client.ToString(), S("SELECT ClientID FROM players WHERE PointsTreeID = @p0", Guid.Empty.ToString()));
			w.Destroy();
		}

		// A group that holds players is refused with a warning and kept; an empty group is deleted.
		[Fact]
		public void DeleteGroup_WithPlayersRefused_EmptyDeleted()
		{
			var db = Start();
			var s = Suffix();
			Guid full = Guid.NewGuid(), empty = Guid.NewGuid();
			db.PointsTree.Insert(full, Guid.Empty, "Полная " + s, false);
			db.PointsTree.Insert(empty, Guid.Empty, "Пустая " + s, false);
			Player(db, "Плеер " + s, full, Guid.NewGuid(), DateTime.Now);
			var w = Main();
			var view = F<TreeView>(w, "PointsTreeView");
			string warning = null;
			foreach (var id in new[] { full, empty })
			{
				Select(view, n => n.PointId == id && n.PlayerId == Guid.Empty);
				Answer<MessageDialog>(d => d.Respond(ResponseType.Yes));
				Answer<MessageDialog>(d => { warning = warning ?? d.Text; d.Respond(ResponseType.Close); }, d => d.MessageType != MessageType.Question);
				Call(w, "OnRemovePlayerOrGroupActionActivated");
			}
			Assert.Equal("Группа Полная " + s + " содержит плееры, удаление невозможно.", warning);
			Assert.Equal(1L, Convert.ToInt64(Db("SELECT COUNT(*) FROM pointstree WHERE PointsTreeID = @p0", full.ToString())));
			Assert.Equal(0L, Convert.ToInt64(Db("SELECT COUNT(*) FROM pointstree WHERE PointsTreeID = @p0", empty.ToString())));
			w.Destroy();
		}

		// Rename through the name dialog, and moving a group under another client's group hands that
		// client to the moved group's own players and to those of its subgroups.
		[Fact]
		public void Rename_AndMoveGroup_ChangesClientOfItsPlayers()
		{
			var db = Start();
			var s = Suffix();
			Guid north = Guid.NewGuid(), south = Guid.NewGuid(), hall = Guid.NewGuid(), northClient = Guid.NewGuid();
			db.PointsTree.Insert(north, Guid.Empty, "Север " + s, false);
			db.PointsTree.Insert(south, Guid.Empty, "Юг " + s, false);
			db.PointsTree.Insert(hall, south, "Зал " + s, false);
			Cm().InsertClient(northClient, "Север " + s);
			Player(db, "С1 " + s, north, northClient, DateTime.Now);
			var direct = Player(db, "Ю1 " + s, south, Guid.NewGuid(), DateTime.Now);
			var nested = Player(db, "Ю2 " + s, hall, Guid.NewGuid(), DateTime.Now);
			var w = Main();
			var view = F<TreeView>(w, "PointsTreeView");

			Select(view, n => n.PointId == south && n.PlayerId == Guid.Empty);
			NameDialog("Юг-Запад " + s);
			Call(w, "OnRenamePlayerOrGroupActivated");
			Assert.Equal("Юг-Запад " + s, S("SELECT Name FROM pointstree WHERE PointsTreeID = @p0", south.ToString()));

			Select(view, n => n.PointId == south && n.PlayerId == Guid.Empty);
			Answer<MovePlayerDialog>(d =>
			{
				Select(F<TreeView>(d, "PointsTreeView"), n => n.PointId == north);
				F<Button>(d, "buttonOk").Click();
			});
			Call(w, "OnMovePlayerActivated");
			Assert.Equal(north.ToString(), S("SELECT ParentID FROM pointstree WHERE PointsTreeID = @p0", south.ToString()));
			foreach (var p in new[] { direct, nested })
				Assert.Equal(northClient.ToString(), S("SELECT ClientID FROM players WHERE PlayerID = @p0", p.ToString()));
			w.Destroy();
		}

		// The group wizard with a new client creates the client, the group and its players with address.
		[Fact]
		public void GroupWizard_NewClient_CreatesClientGroupAndPlayers()
		{
			Start();
			var s = Suffix();
			var w = Main();
			Answer<AddClientWizardDialog>(d =>
			{
				F<ComboBoxEntry>(d, "ClientComboBoxEntry").Entry.Text = "ИП " + s;
				F<Entry>(d, "groupEntry").Text = "Кафе " + s;
				F<Entry>(d, "EmailEntry").Text = "cafe@example.com";
				foreach (var n in new[] { 1, 2 })
				{
					Answer<AddPlayerDialog>(p =>
					{
						F<Entry>(p, "NameEntry").Text = "Плеер " + n + " " + s;
						F<Entry>(p, "AddressEntry").Text = "Адрес " + n;
						F<Button>(p, "buttonOk").Click();
					});
					F<Gtk.Action>(d, "cmsCreateNewPlayerAction").Activate();
				}
				F<Button>(d, "buttonOk").Click();
			});
			Call(w, "OnAddClientWizardActionActivated");
			var client = S("SELECT ClientID FROM clients WHERE DisplayName = @p0", "ИП " + s);
			var group = S("SELECT PointsTreeID FROM pointstree WHERE Name = @p0", "Кафе " + s);
			Assert.NotEqual(string.Empty, client);
			Assert.Equal(2L, Convert.ToInt64(Db("SELECT COUNT(*) FROM players WHERE PointsTreeID = @p0 AND ClientID = @p1", group, client)));
			Assert.Equal("Адрес 2", S("SELECT a.PlaceName FROM playeraddress a JOIN players p ON p.PlayerID = a.PlayerID WHERE p.Name = @p0", "Плеер 2 " + s));
			w.Destroy();
		}

		// The player dialog allows OK only with a name and an address, and with a playlist only for a
		// start time before the end time.
		[Fact]
		public void PlayerDialog_NeedsNameAddressAndOrderedTimes()
		{
			var db = Start();
			var bundle = Guid.NewGuid();
			db.Bundles.Insert(bundle, "Утро " + Suffix());
			App.GetField("_bm", Any).SetValue(null, new BundleManager());
			var model = new AddPlayerDialogModel();
			var d = new AddPlayerDialog(model);
			var ok = F<Button>(d, "buttonOk");
			F<Entry>(d, "NameEntry").Text = "Плеер";
			Assert.False(ok.Sensitive);
			F<Entry>(d, "AddressEntry").Text = "Адрес";
			Assert.True(ok.Sensitive);
			var playlists = F<ComboBoxEntry>(d, "PlaylistComboBoxEntry");
			playlists.SetActiveIter(Find(playlists.Model, 2, bundle));
			F<Entry>(d, "TimeToEntry").Text = "09:00";
			Assert.False(ok.Sensitive);
			F<Entry>(d, "TimeToEntry").Text = "21:00";
			Assert.True(ok.Sensitive);
			// Text typed over the chosen playlist that names none leaves no playlist, and the hidden, mistyped
			// time does not stop OK.
			F<Entry>(d, "TimeToEntry").Text = "2x:00";
			playlists.Entry.Text = "нет такого";
			Assert.Equal(Guid.Empty, model.PlaylistId);
			Assert.True(ok.Sensitive);
			Call(d, "OnOkButtonClicked");
		}

		// On the clients tab a client's data is saved (name shown at once, autoconfirm kept), a user is
		// registered for the client selected when the tab opens, edited with a password change and deleted; a
		// duplicate login and a wrong old password are refused.
		[Fact]
		public void ClientsTab_SaveClient_RegisterEditDeleteUser()
		{
			Start();
			var s = Suffix();
			var client = Guid.NewGuid();
			Cm().InsertClient(client, "0000 Клиент " + s);
			var tab = new ClientsWidget();
			var window = new Window(WindowType.Toplevel);
			window.Add(tab);
			window.ShowAll();
			F<Entry>(tab, "UserEntry").Text = "0000 Клиент-2 " + s;
			F<CheckButton>(tab, "ReelAutoconfirmCheckBox").Active = true;
			Call(tab, "OnClientSaveActionActivated");
			Assert.True(Convert.ToBoolean(Db("SELECT ReelAutoconfirm FROM clients WHERE ClientID = @p0", client.ToString())));
			Assert.Contains(Rows<string>(F<TreeView>(tab, "ClientsTreeView").Model), n => n == "0000 Клиент-2 " + s);

			var login = "u" + s;
			Func<string, string> register = l =>
			{
				Call(tab, "OnUserAccountsAddButtonClicked");
				var r = Window.ListToplevels().OfType<RegisterWindow>().Last(x => x.Visible);
				F<Entry>(r, "NameEntry").Text = "Иван " + s;
				F<Entry>(r, "LoginEntry").Text = l;
				F<Entry>(r, "PasswordEntry").Text = "abc12345";
				F<Entry>(r, "PasswordConfirmEntry").Text = "abc12345";
				F<Button>(r, "AddButton").Click();
				if (!r.Visible)
					return null;
				var error = F<TextView>(F<ErrorViewWidget>(r, "ErrorView"), "Textview").Buffer.Text;
				r.Destroy();
				return error;
			};
			Assert.Null(register(login));
			Assert.Equal("Пользователь с таким логином уже существует", register(login));
			var users = F<TreeView>(tab, "UserAccountsTreeView");
			Assert.Equal(1, users.Model.IterNChildren());
			Assert.Equal(client.ToString(), S("SELECT ClientId FROM user_accounts WHERE Login = @p0", login));

			users.Selection.SelectPath(new TreePath("0"));
			Func<string, string> edit = old =>
			{
				Call(tab, "OnUserAccountsUpdateButtonClicked");
				var e = Window.ListToplevels().OfType<EditorUserWindow>().Last(x => x.Visible);
				F<CheckButton>(e, "ChangePasswordCheckButton").Active = true;
				F<Entry>(e, "OldPasswordEntry").Text = old;
				F<Entry>(e, "NewPasswordEntry").Text = "new12345";
				F<Entry>(e, "PasswordConfirmEntry").Text = "new12345";
				F<Button>(e, "UpdateButton").Click();
				if (!e.Visible)
					return null;
				var error = F<TextView>(F<ErrorViewWidget>(e, "ErrorView"), "Textview").Buffer.Text;
				e.Destroy();
				return error;
			};
			Assert.Equal("Введен неверный пароль", edit("wrong123"));
			Assert.Null(edit("abc12345"));
			Assert.Equal("new12345", S("SELECT Password FROM user_accounts WHERE Login = @p0", login));

			Answer<MessageDialog>(d => d.Respond(ResponseType.Ok));
			Call(tab, "OnUserAccountsDeleteButtonClicked");
			Assert.Equal(0L, Convert.ToInt64(Db("SELECT COUNT(*) FROM user_accounts WHERE Login = @p0", login)));
			Assert.Equal(0, users.Model.IterNChildren());
			window.Destroy();
		}

		// On a group's client card, picking another client and saving hands the group's players to it and
		// keeps that client's own settings.
		[Fact]
		public void ClientCard_AssignsGroupToClient_KeepsItsSettings()
		{
			var db = Start();
			var s = Suffix();
			Guid group = Guid.NewGuid(), oldClient = Guid.NewGuid(), newClient = Guid.NewGuid();
			db.PointsTree.Insert(group, Guid.Empty, "Точка " + s, false);
			Cm().InsertClient(oldClient, "Старый " + s, true);
			Cm().InsertClient(newClient, "Новый " + s, false);
			var player = Player(db, "Плеер " + s, group, oldClient, DateTime.Now);
			var card = new ClientWidget(new PointTreeNode(group, null, "Точка " + s));
			var clients = F<ComboBoxEntry>(card, "ClientComboBoxEntry");
			clients.SetActiveIter(Find(clients.Model, 1, newClient));
			Call(card, "OnSaveActionActivated");
			Assert.Equal(newClient.ToString(), S("SELECT ClientID FROM players WHERE PlayerID = @p0", player.ToString()));
			Assert.False(Convert.ToBoolean(Db("SELECT ReelAutoconfirm FROM clients WHERE ClientID = @p0", newClient.ToString())));
			card.Destroy();
		}

		// A client's name typed in the card's search entry picks that client in the combo, whose rows are
		// sorted by name, also when the database lists the client elsewhere.
		[Fact]
		public void ClientCard_SearchEntryPicksTypedClient()
		{
			var db = Start();
			var s = Suffix();
			Guid group = Guid.NewGuid(), client = new Guid("ffffffff" + Guid.NewGuid().ToString("N").Substring(8));
			db.PointsTree.Insert(group, Guid.Empty, "Точка " + s, false);
			Cm().InsertClient(client, "Яяа " + s, false);
			Cm().InsertClient(new Guid("00000000" + Guid.NewGuid().ToString("N").Substring(8)), "Яяя " + s, false);
			var card = new ClientWidget(new PointTreeNode(group, null, "Точка " + s));
			var clients = F<ComboBoxEntry>(card, "ClientComboBoxEntry");
			F<Entry>(card, "ClienFindEntry").Text = "Яяа " + s;
			TreeIter active;
			clients.GetActiveIter(out active);
			Assert.Equal(client, (Guid)clients.Model.GetValue(active, 1));
			card.Destroy();
		}

		// The journal lists the user events of the chosen source page by page.
		[Fact]
		public void Journal_FiltersBySource_PagesThroughEvents()
		{
			var db = Start();
			var s = Suffix();
			foreach (var n in new[] { 1, 2 })
			{
				var id = Guid.NewGuid();
				db.UserAccounts.InsertUserAccount(new UserAccount { Id = id, Login = "j" + n + s, Name = "Журнал " + n, Password = "abc12345", UserClaims = new UserClaim[0] });
			}
			var journal = new JournalWindow();
			var source = F<ComboBox>(journal, "SourceCombobox");
			source.SetActiveIter(Find(source.Model, 0, "Пользователи"));
			F<SpinButton>(journal, "PageSizeSpinButton").Value = 1;
			F<Button>(journal, "ApplyButton").Click();

			var users = Convert.ToInt64(Db("SELECT COUNT(*) FROM user_eventlogs WHERE EventSourceId = 1 AND @p0 < CreatedTimeUtc AND CreatedTimeUtc < @p1",
				F<DateTime>(journal, "_startDateTime"), F<DateTime>(journal, "_endDateTime")));
			Assert.True(users >= 2);
			Assert.Equal(users.ToString(), F<Label>(journal, "PageNumberLabel").Text);
			var rows = F<TreeView>(journal, "TreeView");
			Func<string> row = () => { TreeIter i; rows.Model.GetIterFirst(out i); return (string)rows.Model.GetValue(i, 2) + "|" + (string)rows.Model.GetValue(i, 4); };
			var first = row();
			F<Button>(journal, "NextButton").Click();
			Assert.StartsWith("Пользователи|", row());
			Assert.NotEqual(first, row());
			journal.Destroy();
		}
	}
}
