/*
 * Runs the main CMS window, a GTK window with tabs, a toolbar, a searchable tree of groups and
 * players and a log strip, and turns tree selections and menu commands into database calls through
 * AppCMS.Db. The tree data lives in _pointsTree, a TreeStore of PointTreeNode. The view shows it
 * through _mainViewFilter, which applies the text search and the extra filter widget. FillTree
 * rebuilds the store from the database, and most edits end by calling UpdatePointsTree or
 * FillTree. Selection, the expanded-group list and the two clipboards survive those rebuilds.
 * Choosing a row swaps the right pane in UpdateMainZone, and Build must run before any other setup
 * because it creates every widget field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IdentityModel.Services;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;
using BatchReportGenerator;
using BundleDownloader;
using BundleSettings;
using DbLayer.DTO;
using DbLayer.DTO.Players;
using DbLayer.DTO.Playlists;
using DbLayer.Interface;
using Gdk;
using GMap.NET;
using GMap.NET.GtkSharp;
using Gtk;
using Hyena;
using MediaBaseCommander;
using NLog;
using TorroRen.CMS.Authorization;
using TorroRen.CMS.Filters;
using QSWidgetLib;
using Action = Gtk.Action;
using Catalog = Mono.Unix.Catalog;

namespace TorroRen.CMS
{
	public class MainWindow : Gtk.Window
	{
		/// <summary>
		/// Licence length in months for players made by OnAddPlayerActionActivated. It is passed
		/// both as the stored period and to AddMonths, so 120 puts the expiry on the same calendar
		/// day ten years after creation.
		/// </summary>
		private const int DefaultLicensePeriod = 120;
		/// <summary>
		/// Reels picked by one of the Copy menu items. A null value means there is nothing to
		/// paste, and the button-press handler then makes the paste item insensitive.
		/// </summary>
		private BundleClipboard _clipboard;
		private Gtk.MenuItem _copyReelsItem;
		/// <summary>
		/// Filter model that PointsTreeView displays on top of _pointsTree. Iterators and paths
		/// read from the view belong to this model, so they are converted with
		/// ConvertIterToChildIter or ConvertPathToChildPath before being used on _pointsTree.
		/// </summary>
		private Gtk.TreeModelFilter _mainViewFilter;
		/// <summary>
		/// Counters that FillTree sets to zero and ShowStatusPayersStatusbar raises while walking
		/// the tree. They hold real totals only right after that walk.
		/// </summary>
		private int _offline;
		private int _online;
		private Gtk.MenuItem _pasteReelsItem;
		private Gtk.MenuItem _pasteBgMusicItem;
		/// <summary>
		/// Source player for a background-music paste. Only the id is kept, so the schedule is read
		/// from the database when the paste runs, not when the copy is made.
		/// </summary>
		private PlayerClipboard _playerClipboard;
		/// <summary>
		/// Backing store with a single PointTreeNode column. Groups and players are both rows here
		/// and are told apart by which of their ids is empty.
		/// </summary>
		private Gtk.TreeStore _pointsTree;
		private Gtk.Menu _rmbMenu;
		private bool _showLogView;
		private Gtk.Menu _trashMenu;
		/// <summary>
		/// When true, FillStructure loads only players whose State equals 1. A right-click then
		/// opens the restore and final-delete menu instead of the normal one.
		/// </summary>
		private bool _trashViewActivated;

		private Gtk.UIManager UIManager;
		private Gtk.Action cmsCreateNewPlayerAction;
		private Gtk.Action cmsRemoveAction;
		private Gtk.Action cmsRefreshAction;
		private Gtk.Action cmsAddGroupAction;
		private Gtk.ToggleAction undeleteAction;
		private Gtk.Action cmsGroupWizardAction;
		private Gtk.Action addPlayerWizardAction;
		private Gtk.Action newAction;
		private Gtk.Action generateReportAction;
		private Gtk.VBox vbox1;
		private Gtk.Notebook notebook3;
		private Gtk.VBox main;
		private Gtk.Toolbar toolbar1;
		private Gtk.HPaned MainZone;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.Image image1;
		private Gtk.Entry PlayerFilterEntry;
		private Gtk.Button PlayerFilterButton;
		private Gtk.HBox hbox2;
		private Gtk.Button ExpandAllButton;
		private Gtk.Button CollapseAllButton;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView PointsTreeView;
		private Gtk.Label StatusPlayersLabel;
		private Gtk.VBox vbox3;
		private Gtk.Statusbar statusbar1;
		private Gtk.Label PlayersLabel;
		private PlaylistWidget playlistwidget1;
		private Gtk.Label PlaylistsLabel;
		private PlayerStatWidget playerstatwidget1;
		private Gtk.Label PlayerStatLabel;
		private ClientsWidget clientswidget1;
		private Gtk.Label ClientsLabel;
		private Gtk.Expander expander1;
		private Gtk.ScrolledWindow GtkScrolledWindow7;
		private Gtk.TreeView textViewLog;
		private Gtk.Label GtkLabel21;
		private Gtk.Label labelLog;

		/// <summary>
		/// Holds only the id of the player whose background-music schedule was copied, set by
		/// OnCopyBgMusicActivated and read by OnPasteBgMusicActivated.
		/// </summary>
		private class PlayerClipboard
		{
			public readonly Guid SelectedPlayerId;

			public PlayerClipboard(Guid selectedPlayerId)
			{
				SelectedPlayerId = selectedPlayerId;
			}
		}

		private delegate Exception BgDelegate();

		/// <summary>
		/// Build must come first, because every widget field used below is null until it runs. The
		/// log store gets two RowChanged handlers. One shows each new message on the one-line
		/// labelLog, and the other scrolls the expandable log list to that row. The label update
		/// goes through Application.Invoke, so it runs on the GTK main loop whichever thread
		/// changed the row.
		/// </summary>
		public MainWindow() : base(Gtk.WindowType.Toplevel)
		{
			_logger.Debug("MainWindow create");
			_trashViewActivated = false;
			_clipboard = null;
			Build();
			labelLog.UseMarkup = true;

			_logsStore.RowChanged += (o, args) =>
				{
					var iter = args.Iter;
					var msg = _logsStore.GetValue(iter, 0) as string;
					// Only non-empty rows replace the status line, so a cleared or empty log row
					// leaves the last message shown.
					if (!string.IsNullOrEmpty(msg))
					{
						Application.Invoke(
							(a, b) =>
								{
									labelLog.Markup = msg;
								});
					}
				};

			// The single column shows column 0 of the store as Pango markup, so log lines can
			// carry colour spans.
			textViewLog.AppendColumn(string.Empty, new CellRendererText {}, "markup", 0);
			textViewLog.Model = _logsStore;
			_logsStore.RowChanged += (o, args) =>
				textViewLog.ScrollToCell(args.Path, textViewLog.Columns[0], true, 0f, 0f);
			// Adds the entry assembly version and the current thread principal's identity name to
			// the title set in Build, giving the form "title v.version - user".
			Title = string.Format("{0} v.{1} - {2}", Title, Assembly.GetEntryAssembly().GetName().Version,
				Thread.CurrentPrincipal.Identity.Name);

			// The filter widget sits next to the search entry. Its Changed event swaps
			// _additionalFilter, which FilterNode applies together with the text search.
			var filterWidget = new FilterWidget();
			filterWidget.Changed += FilterOnChanged;
			hbox1.PackStart(filterWidget, false, false, 0);
			clientswidget1.Visible = AppCMS.EnableClients;
			// InitTree creates _pointsTree and the filter model, so it has to come before
			// FillTree. A database error during the first load is reported without ending the
			// program and leaves the tree empty.
			InitTree();
			CreateRmbMenu();
			CreateTrashMenu();
			try
			{
				FindAndUpdateNewPlayers();
				FillTree();
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}

			// A left click on the status line flips _showLogView. Other mouse buttons are ignored.
			labelLog.ButtonPressEvent += (o, args) =>
				{
					if (args.Event.Button == 1)
					{
						_showLogView = !_showLogView;
					}
				};
			// Without client support, the group and player wizards have no client to attach to, so
			// their toolbar actions are hidden.
			if (!AppCMS.EnableClients)
			{
				cmsGroupWizardAction.Visible = false;
				addPlayerWizardAction.Visible = false;
			}

			_logger.Debug("MainWindow created");
		}

		/// <summary>
		/// The order matters. New players are registered in the database first, so the rebuild that
		/// follows already contains them.
		/// </summary>
		public void UpdatePointsTree()
		{
			FindAndUpdateNewPlayers();
			FillTree();
		}
		/// <summary>
		/// Opens the report wizard with no preselected players. The right-click variant
		/// GenerateReportsItem_Activated passes the players under the selected node instead.
		/// </summary>
		protected async void OnGenerateReportActionActivated(object sender, EventArgs e)
		{
			var wizardPresenter = new Presenter(AppCMS.Db, AppCMS.Mediabase, null);
			await wizardPresenter.Initialize().ConfigureAwait(false);
		}

		/// <summary>
		/// Validation callback for ShowNameEntryWindow. A blank or whitespace-only entry gets a
		/// reddish background and switches off one dialog button through SetDlgButtonState. Any
		/// other text restores a white background and switches the button back on.
		/// </summary>
		private static void CheckEntry(Gtk.Dialog dlg, Gtk.Entry ent)
		{
			var enabled = new Gdk.Color(255, 255, 255);
			if (string.IsNullOrWhiteSpace(ent.Text))
			{
				ent.ModifyBase(Gtk.StateType.Normal, new Gdk.Color(255, 144, 117));
				SetDlgButtonState(dlg, false);
				return;
			}
			ent.ModifyBase(Gtk.StateType.Normal, enabled);
			SetDlgButtonState(dlg, true);
		}

		/// <summary>
		/// Lazy depth-first walk over every row of the store in pre-order: each top-level row, then
		/// all of its descendants, then the next top-level row. An empty store yields nothing.
		/// </summary>
		private static IEnumerable<Gtk.TreeIter> Enumerate(Gtk.TreeStore tree)
		{
			Gtk.TreeIter iter;
			if (!tree.GetIterFirst(out iter))
				yield break;
			do
			{
				foreach (var it in Enumerate(tree, iter))
				{
					yield return it;
				}
			} while (tree.IterNext(ref iter));
		}

		/// <summary>
		/// Yields the given row first and then recurses into each child in order. Callers such as
		/// FilterPlayersTree use it to test a row together with its whole subtree.
		/// </summary>
		private static IEnumerable<Gtk.TreeIter> Enumerate(Gtk.TreeStore tree, Gtk.TreeIter iter)
		{
			yield return iter;
			if (tree.IterHasChild(iter))
			{
				Gtk.TreeIter childIter;
				tree.IterChildren(out childIter, iter);
				do
				{
					foreach (var it in Enumerate(tree, childIter))
					{
						yield return it;
					}
				} while (tree.IterNext(ref childIter));
			}
		}

		/// <summary>
		/// Expands every ancestor first, so a row inside a collapsed group can be selected and
		/// scrolled into view. The iterator must come from the given store, because the path is
		/// taken from it.
		/// </summary>
		private static void ExpandAndSelectIter(Gtk.TreeStore tree, Gtk.TreeView treeView, Gtk.TreeIter iter)
		{
			var path = tree.GetPath(iter);
			treeView.ExpandToPath(path);
			treeView.Selection.SelectPath(path);
			treeView.ScrollToCell(path, treeView.GetColumn(0), false, 0, 0);
		}

		/// <summary>
		/// Sort function for _pointsTree, set in InitTree. A row with a PointId is a group. Inside
		/// a group, groups come before players: a group with a Parent against a player returns -1.
		/// At the top level the rule is reversed, because a group without a Parent returns 1 and so
		/// follows players.
		/// </summary>
		private static int PointTreeNodeSortFunc(Gtk.TreeModel model, Gtk.TreeIter a, Gtk.TreeIter b)
		{
			var val1 = (PointTreeNode) model.GetValue(a, 0);
			var val2 = (PointTreeNode) model.GetValue(b, 0);

			if (val1.PointId != Guid.Empty && val2.PointId == Guid.Empty)
			{
				if (val1.Parent != null) return -1;
				return 1;
			}
			if (val1.PointId == Guid.Empty && val2.PointId != Guid.Empty)
			{
				if (val1.Parent != null) return 1;
				return -1;
			}
			// Reached for two groups or two players. They are ordered by name, ignoring case under
			// the current culture, so "alpha" comes before "Beta".
			return String.Compare(val1.Name, val2.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Walks the dialog's widgets looking for the first VBox, then its first HButtonBox, and
		/// changes the sensitivity of the second button found there. If any level is missing or has
		/// too few buttons, nothing changes.
		/// </summary>
		private static void SetDlgButtonState(Gtk.Dialog dlg, bool enabled)
		{
			List<Gtk.VBox> boxes = dlg.AllChildren.OfType<Gtk.VBox>().ToList();
			if ((boxes.Count > 0))
			{
				List<Gtk.HButtonBox> boxButtons = boxes[0].AllChildren.OfType<Gtk.HButtonBox>().ToList();
				if ((boxButtons.Count > 0))
				{
					List<Gtk.Button> buttons = boxButtons[0].AllChildren.OfType<Gtk.Button>().ToList();
					if ((buttons.Count > 1))
					{
						buttons[1].Sensitive = enabled;
					}
				}
			}
		}

		#region AddGroup
		/// <summary>
		/// Asks for a name, places the new group under the selected group (or under the group that
		/// holds the selected player), shows it in the store and then saves it. Cancelling or
		/// giving a blank name only logs and returns.
		/// </summary>
		private void AddGroup()
		{
			var id = Guid.NewGuid();
			string name;
			if (ShowNameEntryWindow("Задание имени новой группы", string.Empty, out name) !=
			    Gtk.ResponseType.Ok || string.IsNullOrWhiteSpace(name))
			{
				_logger.Info("Добавление группы отменено пользователем");
				return;
			}
			PointTreeNode parent;
			// Returns TreeIter.Zero when no group can be found from the selection, and the new
			// group is then inserted at the top level with a null parent.
			var parentIter = GetSelectedPointIter(out parent);
			var newGroup = new PointTreeNode(id, parent, name);
			var rmessage = string.Format("Добавление группы {0}", newGroup.Name);
			_logger.Info(rmessage);
			_logger.Debug("Adding group {0}", newGroup.Name);
			// Inserts at position 0. The store's sort function then moves the row to its sorted
			// place among its siblings.
			newGroup.TreePos = parentIter.Equals(TreeIter.Zero)
				? _pointsTree.InsertWithValues(0, newGroup)
				: _pointsTree.InsertWithValues(parentIter, 0, newGroup);
			// The path is read from _pointsTree right after insertion and reused below to select
			// the new group and scroll to it.
			var newGroupPath = _pointsTree.GetPath(newGroup.TreePos);
			try
			{
				// A top-level group is stored with parent Guid.Empty, which is the same key
				// FillStructure uses to find root groups.
				AppCMS.Db.PointsTree.Insert(id, parent != null ? parent.PointId : Guid.Empty, name, false);

				rmessage = string.Format("Добавление группы {0} завершено", newGroup.Name);
				_logger.Info(rmessage);
				_logger.Debug("Adding group {0} done", newGroup.Name);
				PointsTreeView.Selection.SelectPath(newGroupPath);
				PointsTreeView.ScrollToCell(newGroupPath, PointsTreeView.GetColumn(0), false, 0, 0);
			}
			catch (ArgumentOutOfRangeException)
			{
				// This case is reported with the second argument set to true, unlike the database
				// errors below, which pass false.
				AppCMS.ReportError(
					new Exception("Попытка создания узла с пустым ид. Пожалуйста, свяжитесь с разработчиками"), true);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}
		#endregion

		/// <summary>
		/// Removes all columns from the view and replaces _pointsTree with a new empty store of
		/// PointTreeNode. The selected row's path is written into the cursor parameter before
		/// anything is removed.
		/// </summary>
		private void ClearTree(Gtk.TreePath cursor)
		{
			_logger.Debug("ClearTree");
			Gtk.TreeIter iter;
			if (PointsTreeView.Selection.GetSelected(out iter))
			{
				cursor = PointsTreeView.Model.GetPath(iter);
			}

			foreach (var tvc in PointsTreeView.Columns)
			{
				PointsTreeView.RemoveColumn(tvc);
			}
			_pointsTree = new Gtk.TreeStore(typeof (PointTreeNode));
		}

		/// <summary>
		/// Builds the only column of the points tree by packing five renderers side by side: node
		/// icon, name, playlist-state icon, licence-state icon and request icon. GTK calls each
		/// cell data function for every row it draws. The name cell has a fixed size of 360×20, so
		/// the icons after it line up across rows.
		/// </summary>
		private void CreateColumns()
		{
			var column = new Gtk.TreeViewColumn {Title = "point"};

			var iconRenderer = new Gtk.CellRendererPixbuf();
			column.PackStart(iconRenderer, false);
			column.SetCellDataFunc(iconRenderer,
				RenderPlayerIcon);

			var textRenderer = new Gtk.CellRendererText();
			textRenderer.SetFixedSize(360, 20);
			column.PackStart(textRenderer, false);
			column.SetCellDataFunc(textRenderer,
				RenderPlayerText);

			//плейлист экшн
			var playlistActionIconRenderer = new Gtk.CellRendererPixbuf();
			playlistActionIconRenderer.Xalign = 0f;
			column.PackStart(playlistActionIconRenderer, false);
			column.SetCellDataFunc(playlistActionIconRenderer,
				RenderPlaylistIcon);

			//ключ
			var licensceActionIconRenderer = new Gtk.CellRendererPixbuf();
			licensceActionIconRenderer.Xalign = 0f;
			column.PackStart(licensceActionIconRenderer, false);
			column.SetCellDataFunc(licensceActionIconRenderer,
				RenderLicensceIcon);
			var requestRenderer = new Gtk.CellRendererPixbuf();
			requestRenderer.Xalign = 0f;
			column.PackStart(requestRenderer, false);
			column.SetCellDataFunc(requestRenderer,
				RenderRequestIcon);
			PointsTreeView.AppendColumn(column);
		}

		#region CreateRmbMenu
		/// <summary>
		/// Built once by the constructor and reused for every right-click. The copy and paste items
		/// are kept in fields so OnPointsTreeViewButtonPressEvent can switch them on or off each
		/// time the menu opens.
		/// </summary>
		private void CreateRmbMenu()
		{
			_rmbMenu = new Gtk.Menu();
			var itemRename = new Gtk.MenuItem("Переименовать");
			var itemRefresh = new Gtk.MenuItem("Обновить список");
			var itemDel = new Gtk.MenuItem("Удалить");
			var itemAdd = new Gtk.MenuItem("Добавить группу");
			var itemAddPlayer = new Gtk.MenuItem("Добавить плеер");
			var itemCopyBgMusic = new Gtk.MenuItem("Расписание музыки");
			_pasteBgMusicItem = new Gtk.MenuItem("Вставить расписание музыки");
			var itemMove = new Gtk.MenuItem("Переместить");
			_pasteReelsItem = new Gtk.MenuItem("Вставить ролики");
			_copyReelsItem = new Gtk.MenuItem("Копировать...");
			// The Copy submenu groups three sources: all reels, a chosen set of reels, and the
			// background-music schedule. Its paste counterparts sit in the top-level menu.
			var itemCopyReels_SubMenu = new Gtk.Menu();
			var itemCopyReels_All = new Gtk.MenuItem("Все ролики");
			var itemCopyReels_Select = new Gtk.MenuItem("Выбрать ролики");
			itemCopyReels_SubMenu.Add(itemCopyReels_All);
			itemCopyReels_SubMenu.Add(itemCopyReels_Select);
			itemCopyReels_SubMenu.Add(itemCopyBgMusic);
			_copyReelsItem.Submenu = itemCopyReels_SubMenu;
			var itemRegeneratePlaylist = new Gtk.MenuItem("Перегенерировать программу");
			var itemGenerateReport = new Gtk.MenuItem("Создать отчёты ВОИС КИМ и РАО для группы/плеера");

			itemRename.Activated += OnRenamePlayerOrGroupActivated;
			itemRefresh.Activated += OnRefreshActionActivated;
			itemDel.Activated += OnRemovePlayerOrGroupActionActivated;
			itemAdd.Activated += OnAddGroupActionActivated;
			itemAddPlayer.Activated += OnAddPlayerActionActivated;
			itemCopyReels_All.Activated += OnCopyReels_All_Activated;
			itemCopyReels_Select.Activated += OnCopyReels_Select_Activated;
			_pasteReelsItem.Activated += OnPasteReelsActivated;
			itemMove.Activated += OnMovePlayerActivated;
			itemCopyBgMusic.Activated += OnCopyBgMusicActivated;
			_pasteBgMusicItem.Activated += OnPasteBgMusicActivated;
			itemRegeneratePlaylist.Activated += OnGeneratePlaylistsActivated;
			itemGenerateReport.Activated += GenerateReportsItem_Activated;

			_rmbMenu.Add(itemRename);
			_rmbMenu.Add(itemRefresh);
			_rmbMenu.Add(itemDel);
			_rmbMenu.Add(itemAdd);
			_rmbMenu.Add(itemAddPlayer);
			_rmbMenu.Add(new Gtk.SeparatorMenuItem());
			_rmbMenu.Add(_copyReelsItem);
			_rmbMenu.Add(_pasteReelsItem);
			_rmbMenu.Add(_pasteBgMusicItem);
			_rmbMenu.Add(itemMove);
			_rmbMenu.Add(itemRegeneratePlaylist);
			_rmbMenu.Add(itemGenerateReport);
		}
		#endregion

		#region CreateTrashMenu
		/// <summary>
		/// Menu used only while the trash view is on. It offers restoring a player and deleting it
		/// for good, wired to RestoreGroupOrPlayer and FullDeleteGroupOrPlayer.
		/// </summary>
		private void CreateTrashMenu()
		{
			_trashMenu = new Gtk.Menu();
			var itemRestore = new Gtk.MenuItem("Восстановить");
			var itemFullDelete = new Gtk.MenuItem("Удалить окончательно");

			itemRestore.Activated += OnRestorePlayerActionActivated;
			itemFullDelete.Activated += OnFullDeleteActionActivated;

			_trashMenu.Add(itemRestore);
			_trashMenu.Add(itemFullDelete);
		}
		#endregion

		#region DeleteGroup
		/// <summary>
		/// Deletes a group after a yes/no question, and only if no player sits anywhere below it.
		/// On success the tree is reloaded and an info dialog confirms the deletion. Database
		/// errors are reported without ending the program.
		/// </summary>
		private void DeleteGroup(PointTreeNode node)
		{
			// A row with an empty PointId is not a group, so there is nothing to delete.
			if (node.PointId == Guid.Empty)
				return;
			var cd =
				new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Question, Gtk.ButtonsType.YesNo,
					"Действительно удалить группу {0}?\n", new object[] {node.Name});
			var result = (Gtk.ResponseType) cd.Run();
			cd.Destroy();
			if (result == Gtk.ResponseType.Yes)
			{
				try
				{
					// Checks the whole subtree. A group that has any player among its descendants
					// is refused, so only groups without players reach the database delete.
					if (node.GetAllChildPlayers().Any())
					{
						var warnDialog = new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Warning,
							Gtk.ButtonsType.Close, "Группа {0} содержит плееры, удаление невозможно.", new object[] {node.Name});
						warnDialog.Run();
						warnDialog.Destroy();
						return;
					}

					var rmessage = string.Format("Удаление группы {0}", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Deleting group {0} [ID:{1}]", node.Name, node.PlayerId);
					AppCMS.Db.PointsTree.Delete(node.PointId);
					// Reloads from the database rather than removing the row locally. This also
					// drops any subgroups that were under the deleted group.
					UpdatePointsTree();
					rmessage = string.Format("Удаление группы {0} завершено", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Deleting group done {0} [ID:{1}]", node.Name, node.PlayerId);

					var infoDialog = new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Info, Gtk.ButtonsType.Close,
						rmessage, new object[] {});
					infoDialog.Run();
					infoDialog.Destroy();
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}
		/// <summary>
		/// Handler for the Delete key, the toolbar remove action and the menu item. It routes the
		/// selected row to DeletePlayer or DeleteGroup.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "PlayersResource", Operation = "Delete")]
		private void DeleteGroupOrPlayer()
		{
			// The imperative Demand runs the claims check when the method runs. If the configured
			// claims authorization manager denies Delete on PlayersResource, it throws a
			// SecurityException and nothing below runs.
			new ClaimsPrincipalPermission("PlayersResource", "Delete").Demand();
			TreeIter selectedIter;
			TreeModel selectedModel;
			PointsTreeView.Selection.GetSelected(out selectedModel, out selectedIter);

			if (selectedModel != null && !selectedIter.Equals(TreeIter.Zero))
			{
				var selectedNode = selectedModel.GetValue(selectedIter, 0) as PointTreeNode;
				if (selectedNode != null)
				{
					// The selection belongs to the filter model, but deletion works on
					// _pointsTree, so the iterator is converted first.
					var iterToDelete = _mainViewFilter.ConvertIterToChildIter(selectedIter);
					// A non-empty PlayerId marks a player row. Every other row is handled as a
					// group.
					if (selectedNode.PlayerId != Guid.Empty)
					{
						DeletePlayer(_pointsTree, iterToDelete, selectedNode);
					}
					else
					{
						DeleteGroup(selectedNode);
					}
				}
			}
		}
		#endregion

		#region DeletePlayer
		/// <summary>
		/// Moves one player to the recycle bin after confirmation. It picks the row to select
		/// afterwards, removes the player's row from the store, calls Players.Delete and then
		/// reloads the whole tree.
		/// </summary>
		private void DeletePlayer(Gtk.TreeStore model, Gtk.TreeIter iterToDelete, PointTreeNode node)
		{
			var cd =
				new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Question, Gtk.ButtonsType.YesNo,
					"Действительно удалить плеер {0} в корзину?", new object[] {node.Name});
			var result = (Gtk.ResponseType) cd.Run();
			cd.Destroy();
			if (result == Gtk.ResponseType.Yes)
			{
				// Picks the row that takes over the selection. The next sibling is tried first,
				// then the previous one, and when the player was an only child its parent is used.
				// For siblings A, B, C, deleting C selects B, and deleting the only player in a
				// group selects the group.
				var iter = iterToDelete;
				if (!model.IterNext(ref iter))
				{
					iter = iterToDelete;
					if (!TreeStoreExtensions.IterPrevious(model, ref iter))
					{
						model.IterParent(out iter, iterToDelete);
					}
				}
				// The row leaves the store before the database call. The final UpdatePointsTree
				// reloads everything from the database, so the tree ends up showing what was
				// actually stored.
				model.Remove(ref iterToDelete);
				try
				{
					var rmessage = string.Format("Удаление плеера {0} в корзину", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Moving player {0} [ID:{1}] to recycle bin", node.Name, node.PlayerId);
					// Sends the player to the recycle bin instead of erasing it. FullDeletePlayer
					// later uses RealDelete for the final removal.
					AppCMS.Db.Players.Delete(node.PlayerId);
					rmessage = string.Format("Удаление плеера {0} в корзину завершено", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Moving player {0} [ID:{1}] to recycle bin done", node.Name, node.PlayerId);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
				PointsTreeView.Selection.SelectPath(model.GetPath(iter));
				PointsTreeView.ActivateRow(model.GetPath(iter), PointsTreeView.Columns[0]);
				UpdatePointsTree();
			}
		}
		#endregion

		#region FillStructure
		/// <summary>
		/// Loads all groups and players in two queries, groups them by parent id, and hands them to
		/// the recursive overload starting from the top level.
		/// </summary>
		private void FillStructure(Gtk.TreeStore pointsTree)
		{
			// Group nodes start with no parent. The recursive overload sets Parent as it places
			// them in the tree.
			var points =
				AppCMS.Db.PointsTree.GetAll().ToLookup(item => item.parent,
					item => new PointTreeNode(item.point, null, item.name));
			// Keeps State == 1 players only in the trash view and every other player only in the
			// normal view. With the trash view off, (State == 1) must be false; with it on, it
			// must be true.
			var players =
				AppCMS.Db.Players.GetAllPlayers().Where(player => !(_trashViewActivated == (player.State == 1))).ToLookup(
					player => player.PointsTreeID, player => new PointTreeNode(player));
			FillStructure(pointsTree, points, players, null);
		}

		/// <summary>
		/// Inserts the child groups of parent (or the top-level groups when parent is null),
		/// recursing into each one, and then inserts the players of that same level. Each node's
		/// TreePos records its store iterator, and deeper levels use it as their insertion parent.
		/// </summary>
		private void FillStructure(Gtk.TreeStore pointsTree, ILookup<Guid, PointTreeNode> groups,
			ILookup<Guid, PointTreeNode> players, PointTreeNode parent)
		{
			var i = 0;
			// Guid.Empty is the key for top-level groups. An ILookup returns an empty sequence for
			// a key it does not hold, so a group with no subgroups simply skips the loop.
			var foundedClients = groups[parent != null ? parent.PointId : Guid.Empty];

			if (parent == null)
			{
				var msg = String.Format("Найдено {0} плееров, идёт загрузка...", foundedClients.Count());
				_logger.Info(msg);
				_logger.Debug("Loading {0} nodes", foundedClients.Count());
			}
			foreach (var node in foundedClients)
			{
				node.Parent = parent;
				// The counter i keeps running across groups and players, so every sibling gets its
				// own insert position. The sort function reorders them afterwards.
				node.TreePos = parent != null
					? pointsTree.InsertWithValues(parent.TreePos, i++, node)
					: pointsTree.InsertWithValues(i++, node);
				// The recursion goes as deep as groups are nested. A node without a PointId has no
				// subtree to load.
				if(node.PointId != Guid.Empty)
					FillStructure(pointsTree, groups, players, node);
			}

			var foundedPlayers = players[parent != null ? parent.PointId : Guid.Empty];
			TreeIter defaultIter;
			// defaultIter is whatever row is first at the top level at this moment. Players whose
			// group id is Guid.Empty are nested under that row instead of being placed at the top
			// level. If the store is still empty, GetIterFirst returns false and defaultIter keeps
			// its default value.
			pointsTree.GetIterFirst(out defaultIter);

			foreach (var node in foundedPlayers)
			{
				node.Parent = parent;
				node.TreePos = pointsTree.InsertWithValues(parent != null ? parent.TreePos : defaultIter, i++, node);
			}
			if (parent == null)
			{
				_logger.Debug("Loading nodes done");
				_logger.Info("Загрузка плееров завершена");
			}
		}
		#endregion

		/// <summary>
		/// Rebuilds the whole tree from the database while keeping the view's state. It remembers
		/// the selected node, clears and refills the store, re-expands the saved groups, selects
		/// the remembered node again, and then counts players for the status label.
		/// </summary>
		private void FillTree()
		{
			_logger.Info("Загрузка списка плееров...");
			_logger.Debug("FillTree");
			PointTreeNode selectedNode = null;
			TreeIter iter;
			// The selected node is saved before Clear, because clearing invalidates every
			// iterator. It is found again afterwards by PointTreeNode equality, not by path, since
			// paths shift when rows change.
			if (PointsTreeView.Selection.GetSelected(out iter))
			{
				selectedNode = PointsTreeView.Model.GetValue(iter, 0) as PointTreeNode;
			}
			_pointsTree.Clear();
			_logger.Debug("FillTree prepared");
			FillStructure(_pointsTree);
			_logger.Debug("Structure filled");
			_logger.Debug("FillTree set model");
			// Re-expands only the groups listed in _groupsExpand. Every other group stays
			// collapsed after the rebuild.
			PointsTreeView.Model.Foreach(GroupsExpand);
			_logger.Debug("FillTree SelectPath");
			if (selectedNode != null)
			{
				ExpandAndSelectIter(_pointsTree, PointsTreeView,
					Enumerate(_pointsTree).FirstOrDefault(it => selectedNode.Equals(_pointsTree.GetValue(it, 0) as PointTreeNode)));
			}
			// The counters are reset before the walk because ShowStatusPayersStatusbar only adds
			// to them. With 10 players of which 3 carry Warning or Error, the label reads 10
			// (7/3), with 7 in green and 3 in red.
			_online = 0;
			_offline = 0;
			_logger.Debug("FillTree ShowStatusPayersStatusbar");
			PointsTreeView.Model.Foreach(ShowStatusPayersStatusbar);
			_logger.Debug("FillTree done");
			var msg = string.Format("Плееров: {0} (<span  foreground='dark green'>{1}</span>/<span  foreground='red'>{2}</span>)",
					_online + _offline, _online, _offline);
			StatusPlayersLabel.Text = msg;
			// Markup is switched on after the text is set, so the span tags in msg are shown as
			// colours rather than as literal text.
			StatusPlayersLabel.UseMarkup = true;
		}

		/// <summary>
		/// A node passes when the search text is empty or is found, ignoring case, in its name, MAC
		/// or licence key, and also when the extra filter from the filter widget accepts it. For
		/// example, "ab" matches the name "Lab-3" or a MAC containing "AB". The extra filter
		/// applies even when the search text is empty.
		/// </summary>
		private bool FilterNode(PointTreeNode node, string searchText)
		{
			return
				(string.IsNullOrEmpty(searchText) ||
					node.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1 ||
					node.Mac.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1 ||
					node.LicenseKey.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) > -1) &&
				_additionalFilter.Filter(node);
		}

        /// <summary>
        /// Visible function of _mainViewFilter, called with rows of _pointsTree. A row stays
        /// visible when it or any row below it passes FilterNode. So a group remains on screen,
        /// with its whole path open, as long as one of its players matches. Rows whose value is not
        /// yet a PointTreeNode, such as a row in the middle of insertion, are always shown.
        /// </summary>
        private bool FilterPlayersTree(Gtk.TreeModel model, Gtk.TreeIter iter)
        {
            if (!(model.GetValue(iter, 0) is PointTreeNode)) return true;
            return Enumerate(_pointsTree, iter).Select(it => _pointsTree.GetValue(it, 0)).Cast<PointTreeNode>().Any(child => FilterNode(child, PlayerFilterEntry.Text));
        }

		/// <summary>
		/// Makes sure the group for unconnected players exists and then asks the database to pick
		/// up newly appeared players, passing Guid.Empty. Both calls run before every rebuild
		/// through UpdatePointsTree and the constructor.
		/// </summary>
		private void FindAndUpdateNewPlayers()
		{
			_logger.Info("Поиск новых плееров...");
			_logger.Debug("FindAndUpdateNewPlayers");
			AppCMS.Db.PointsTree.CreateUnconnectedPlayersRoot();
			AppCMS.Db.Players.UpdateNewPlayers(Guid.Empty);
			_logger.Debug("FindAndUpdateNewPlayers done");
			_logger.Info("Поиск новых плееров завершён");
		}

		#region FullDeleteGroupOrPlayer
		/// <summary>
		/// Trash-view counterpart of DeleteGroupOrPlayer. Only player rows are handled; a selected
		/// group is ignored.
		/// </summary>
		private void FullDeleteGroupOrPlayer()
		{
			TreeIter selectedIter;
			TreeModel selectedModel;
			PointsTreeView.Selection.GetSelected(out selectedModel, out selectedIter);

			if (selectedModel != null && !selectedIter.Equals(TreeIter.Zero))
			{
				var selectedNode = selectedModel.GetValue(selectedIter, 0) as PointTreeNode;
				if (selectedNode != null)
				{
					var iterToDelete = _mainViewFilter.ConvertIterToChildIter(selectedIter);
					if (selectedNode.PlayerId != Guid.Empty)
					{
						FullDeletePlayer(_pointsTree, iterToDelete, selectedNode);
					}
				}
			}
		}
		#endregion

		#region FullDeletePlayer
		/// <summary>
		/// Removes a player from the recycle bin for good after a confirmation whose text says an
		/// active player comes back on its own but loses its data and playlist. Otherwise it
		/// follows the same steps as DeletePlayer: pick a neighbour row, remove the row, delete in
		/// the database, reselect and reload.
		/// </summary>
		private void FullDeletePlayer(Gtk.TreeStore model, Gtk.TreeIter iterToDelete, PointTreeNode node)
		{
			var cd =
				new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Question, Gtk.ButtonsType.YesNo,
					"Удалить плеер {0} окончательно?\n Если плеер активен, он будет восстановлен автоматически, но информация о нём и его плейлист будет утрачены", new object[] {node.Name});
			var result = (Gtk.ResponseType) cd.Run();
			cd.Destroy();
			if (result == Gtk.ResponseType.Yes)
			{
				// Same choice as in DeletePlayer: the next sibling, else the previous sibling,
				// else the parent row becomes the new selection.
				var iter = iterToDelete;
				if (!model.IterNext(ref iter))
				{
					iter = iterToDelete;
					if (!TreeStoreExtensions.IterPrevious(model, ref iter))
					{
						model.IterParent(out iter, iterToDelete);
					}
				}
				model.Remove(ref iterToDelete);
				try
				{
					var rmessage = string.Format("Удаление плеера {0} из корзины", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Deleting player {0} [ID:{1}]", node.Name, node.PlayerId);
					AppCMS.Db.Players.RealDelete(node.PlayerId);
					rmessage = string.Format("Удаление плеера {0} из корзины завершено", node.Name);
					_logger.Info(rmessage);
					_logger.Debug("Deleting player {0} [ID:{1}] done", node.Name, node.PlayerId);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
				PointsTreeView.Selection.SelectPath(model.GetPath(iter));
				PointsTreeView.ActivateRow(model.GetPath(iter), PointsTreeView.Columns[0]);
				UpdatePointsTree();
			}
		}
		#endregion

		/// <summary>
		/// Regenerates the playlist of one player, or of every player below a group by recursing
		/// through its children. A group with no children produces no calls.
		/// </summary>
		private void GeneratePlaylistForNode(PointTreeNode node)
		{
			if (node.PlayerId != Guid.Empty)
			{
				var plsManager = new PlaylistExtManager(node.PlayerId);
				plsManager.Generate();
			}
			else
			{
				node.GetChildren().ForEach(GeneratePlaylistForNode);
			}
		}

		//Генерация отчётов с помощью мастера
		private async void GenerateReportsItem_Activated(object sender, EventArgs e)
		{
			// Builds a list of players from the selected node and opens the report wizard with it.
			// Nothing happens when no row is selected.
			var selectedNode = GetSelectedNode();
			if (selectedNode != null)
			{
				var children = selectedNode.GetAllChildPlayers();
				// Reuses the sequence when it already is a list, and otherwise copies it once, so
				// Any and Select below do not walk the subtree twice.
				IList<PointTreeNode> tmpList = (children as IList<PointTreeNode>) ?? children.ToList();
				// When no players sit below the node, the node itself becomes the only entry. For
				// a player row, that entry is the player.
				IEnumerable<PlayerInfo> players = tmpList.Any()
					? tmpList.Select(x => new PlayerInfo {Name = x.Name, PlayerID = x.PlayerId, State = x.State}).ToList()
					: new List<PlayerInfo> {new PlayerInfo {PlayerID = selectedNode.PlayerId, Name = selectedNode.Name, State = selectedNode.State}};

				var wizardPresenter = new Presenter(AppCMS.Db, AppCMS.Mediabase, players);
				await wizardPresenter.Initialize().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Returns the selected row's PointTreeNode as read through the filter model, which is the
		/// same object stored in _pointsTree. Returns null when nothing is selected.
		/// </summary>
		private PointTreeNode GetSelectedNode()
		{
			TreeIter selectedIter;
			TreeModel selectedModel;
			PointsTreeView.Selection.GetSelected(out selectedModel, out selectedIter);

			if (selectedModel != null && !selectedIter.Equals(TreeIter.Zero))
			{
				var selectedNode = selectedModel.GetValue(selectedIter, 0) as PointTreeNode;
				return selectedNode;
			}
			return null;
		}

		/// <summary>
		/// Returns the selected group, or the parent row of the selected player, working on the
		/// filter model. Used by the player wizard to preselect a destination group.
		/// </summary>
		private PointTreeNode GetSelectedPoint()
		{
			PointTreeNode selectedPoint = null;
			TreeIter iter;
			var isSelected = PointsTreeView.Selection.GetSelected(out iter);
			var view = PointsTreeView.Model;
			if (isSelected)
			{
				selectedPoint = view.GetValue(iter, 0) as PointTreeNode;
				if (selectedPoint == null || selectedPoint.PlayerId != Guid.Empty)
				{
					TreeIter parent;
					view.IterParent(out parent, iter);
					selectedPoint = view.GetValue(parent, 0) as PointTreeNode;
				}
			}
			return selectedPoint;
		}

		/// <summary>
		/// Resolves the selection to a group in _pointsTree coordinates and returns both its
		/// iterator and its node. A selected group is returned as it is. A selected player yields
		/// its parent when that parent is a group. Any other case yields TreeIter.Zero with a null
		/// point.
		/// </summary>
		private TreeIter GetSelectedPointIter(out PointTreeNode point)
		{
			point = null;
			TreeIter selectedIter;
			if (!PointsTreeView.Selection.GetSelected(out selectedIter))
				return TreeIter.Zero;
			var modelSelected = (PointsTreeView.Model as TreeModelFilter);
			selectedIter = modelSelected.ConvertIterToChildIter(selectedIter);
			var node = _pointsTree.GetValue(selectedIter, 0) as PointTreeNode;
			if (node == null)
				return TreeIter.Zero;
			if (node.PointId != Guid.Empty)
			{
				point = node;
				return selectedIter;
			}
			TreeIter parentIter;
			if (!_pointsTree.IterParent(out parentIter, selectedIter))
				return TreeIter.Zero;
			var parentNode = _pointsTree.GetValue(parentIter, 0) as PointTreeNode;
			if (parentNode.PointId != Guid.Empty)
			{
				point = parentNode;
				return parentIter;
			}
			return TreeIter.Zero;
		}

		/// <summary>
		/// Foreach callback that re-expands rows whose group id is stored in _groupsExpand.
		/// Returning false tells Foreach to keep visiting the remaining rows.
		/// </summary>
		private bool GroupsExpand(Gtk.TreeModel model, Gtk.TreePath path, Gtk.TreeIter iters)
		{
			var data = (PointTreeNode) model.GetValue(iters, 0);
			if (data.PlayerId == Guid.Empty && _groupsExpand.Contains(data.PointId))
			{
				PointsTreeView.ExpandRow(path, false);
			}
			return false;
		}

		/// <summary>
		/// Ids of groups the user expanded while no search text was set. RowExpanded and
		/// RowCollapsed keep it up to date, and it is replayed after each rebuild and when the
		/// search is cleared.
		/// </summary>
		private List<Guid> _groupsExpand = new List<Guid>();

		/// <summary>
		/// Creates the store and the filter model and attaches them to the view. This runs once,
		/// and FillTree later refills the same store, so the sort function and the filter stay in
		/// place. Any columns already on the view are removed before CreateColumns adds the single
		/// column.
		/// </summary>
		private void InitTree()
		{
			_logger.Debug("InitTree");
			PointsTreeView.ModifyBase(Gtk.StateType.Selected, new Gdk.Color(0x33, 0x99, 0xff));
			foreach (var tvc in PointsTreeView.Columns)
			{
				PointsTreeView.RemoveColumn(tvc);
			}

			_pointsTree = new Gtk.TreeStore(typeof (PointTreeNode));

			CreateColumns();

			// Sort 'root' by name asc
			_pointsTree.SetSortFunc(0, PointTreeNodeSortFunc);
			_pointsTree.SetSortColumnId(0, Gtk.SortType.Ascending);

			// A null root path makes the filter cover the whole store.
			_mainViewFilter = new Gtk.TreeModelFilter(_pointsTree, null);
			_mainViewFilter.VisibleFunc = FilterPlayersTree;

			PointsTreeView.Model = _mainViewFilter;
		}

		/// <summary>
		/// Runs the client/group wizard. It adds a group either to the existing client chosen in
		/// the dialog or to a newly created client. It then rebuilds the tree, selects the new
		/// group and loads its pane. Any failure is reported through ReportCommonError.
		/// </summary>
		protected void OnAddClientWizardActionActivated(object sender, EventArgs e)
		{
			try
			{
				var model = new AddPointDialogModel();
				var dialog = new AddClientWizardDialog(model);
				var result = dialog.Run();
				if (result == (int) Gtk.ResponseType.Ok)
				{
					var newPointId = Guid.Empty;
					// An empty ClientId means the user asked for a new client, so the other branch
					// creates the client together with the group.
					if (model.ClientId != Guid.Empty)
					{
						try
						{
							newPointId = AddPointWizard.AddPoint(model.ClientId, model.PointName, model.Players);
						}
						catch (ArgumentOutOfRangeException)
						{
							AppCMS.ReportError(
								new Exception("Попытка создания узла с пустым ид. Пожалуйста, свяжитесь с разработчиками"), true);
						}
						catch (Exception)
						{
							throw;
						}
					}
					else
					{
						newPointId = AddPointWizard.CreateClientAndAddPoint(model.Name, model.PointName, model.Players);
					}
					FillTree();
					// The new group is found by walking the rebuilt store and comparing PointId
					// with the id the wizard returned.
					ExpandAndSelectIter(_pointsTree, PointsTreeView,
						Enumerate(_pointsTree).FirstOrDefault(it => ((PointTreeNode) _pointsTree.GetValue(it, 0)).PointId == newPointId));
					UpdateMainZone(PointsTreeView);
				}
			}
			catch (Exception ex)
			{
				AppCMS.ReportCommonError(ex, "Во время выполнения операции добавления произошла ошибка: ", true, true);
			}
		}

		protected void OnAddGroupActionActivated(object sender, EventArgs e)
		{
			AddGroup();
		}

		#region AddPlayer
		/// <summary>
		/// Creates a player with default data. If a group is selected, its client is resolved first
		/// (asking the user when the group has none), and the player is moved into that group.
		/// Without a selected group the player stays where InsertNewPlayer put it.
		/// </summary>
		protected void OnAddPlayerActionActivated(object sender, EventArgs e)
		{
			try
			{
				Guid? clientId = null;
				var point = GetSelectedNode();
				if (point != null && point.PlayerId == Guid.Empty)
				{
					clientId = GetClientByGroupId(point.PointId);
					// A null client means the client dialog was closed without a choice, so the
					// player is not created at all.
					if(clientId == null)
						return;
				}
				var newPlayerId = Guid.NewGuid();
				var rmessage = string.Format("Добавление плеера {0}", newPlayerId);
				_logger.Info(rmessage);
				_logger.Debug("Adding player {0}", newPlayerId);
				// The player is inserted with empty fields, and its own id is then used as its
				// name, so it shows up in the tree with a readable label until it is renamed.
				AppCMS.Db.Players.InsertNewPlayer(newPlayerId, string.Empty, string.Empty, string.Empty);
				AppCMS.Db.Players.UpdatePlayerName(newPlayerId, newPlayerId.ToString());
				if (clientId.HasValue)
				{
					_logger.Debug("Searching client for player {0} done. Client: [ID:{1}]", newPlayerId, clientId);
					_logger.Debug("Moving player {0} to group {1}", newPlayerId, point.Name);
					AppCMS.Db.Players.MovePlayer(newPlayerId, point.PointId, clientId.Value);
					_logger.Debug("Moving player {0} to group {1} done", newPlayerId, point.Name);
				}

				// Creation and renewal dates are both midnight of today, converted with
				// DateTimeUtil.ToTimeT. The expiry is the same midnight DefaultLicensePeriod
				// months later.
				var fromDate = DateTimeUtil.ToTimeT(DateTime.Now.Date);
				var licenseKey = Guid.NewGuid().ToString();
				_logger.Debug(
					"Updating player {0} license: ID:{1}, period:{2}, create:{3}, renew:{4}, expire:{5}, active:true",
					newPlayerId, licenseKey, DefaultLicensePeriod, fromDate, fromDate,
					DateTimeUtil.ToTimeT(DateTime.Now.Date.AddMonths(DefaultLicensePeriod)));
				// A fresh GUID string becomes the licence key, and the final true marks the
				// licence active.
				AppCMS.Db.Players.UpdatePlayerLicense(newPlayerId, string.Empty, string.Empty, licenseKey, DefaultLicensePeriod,
					fromDate, fromDate, DateTimeUtil.ToTimeT(DateTime.Now.Date.AddMonths(DefaultLicensePeriod)), true);
				_logger.Debug("Updating player {0} license done", newPlayerId);
				_logger.Debug(
					"Updating player {0} limits: day:{1}, week:{2}, month:{3}, daysOfWeek:{4}, timeFrom:{5}, timeTo:{6}",
					newPlayerId, 5000, 35000, 150000, 127, TimeSpan.Zero, TimeSpan.FromDays(1) - TimeSpan.FromTicks(1));
				// Default limits. The week limit is 7 × 5000, the month limit is 30 × 5000, 127 is
				// binary 1111111 and so sets the seven low bits of DaysOfWeekMask, and TimeTo is
				// one tick before 24:00, so the window spans the whole day.
				AppCMS.Db.Players.UpdateLimits(newPlayerId, new PlayerLimits
				{
					DayLimit = 5000, WeekLimit = 35000, MonthLimit = 150000, DaysOfWeekMask = 127, TimeFrom = TimeSpan.Zero,
					TimeTo =
						TimeSpan.FromDays(1) - TimeSpan.FromTicks(1)
				});
				UpdatePointsTree();
				rmessage = string.Format("Добавление плеера {0} завершено", newPlayerId);
				_logger.Info(rmessage);
				_logger.Debug("Adding player {0} done", newPlayerId);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}
		#endregion

		/// <summary>
		/// Runs the add-player wizard with the group picked in the tree as the default. It creates
		/// the player through AddPointWizard, then rebuilds the tree and selects the new player.
		/// Any failure is reported through ReportCommonError.
		/// </summary>
		protected void OnAddPlayerWizardActionActivated(object sender, EventArgs e)
		{
			try
			{
				var wizard = new AddPlayerDialogModel {CanSelectGroup = true};
				var pt = GetSelectedPoint();
				if (pt != null && pt.PointId != Guid.Empty)
				{
					wizard.SelectedGroupID = pt.PointId;
				}
				var dialog = new AddPlayerDialog(wizard);
				var result = dialog.Run();
				// Destroying the dialog before reading results is fine, because the entered values
				// live in the model object.
				dialog.Destroy();
				if (result == (int) Gtk.ResponseType.Ok)
				{
					// The client comes from the group chosen in the wizard, not from the tree
					// selection. Without a client nothing is created.
					var clientId = GetClientByGroupId(wizard.SelectedGroupID);
					if (!clientId.HasValue)
						return;
					var newPlayerId =
						AddPointWizard.AddPlayer(wizard.Name, wizard.SelectedGroupID, wizard.PlaylistId, clientId.Value,
							wizard.TimeFrom, wizard.TimeTo, wizard.Address);

					FillTree();
					ExpandAndSelectIter(_pointsTree, PointsTreeView,
						Enumerate(_pointsTree).FirstOrDefault(it => ((PointTreeNode) _pointsTree.GetValue(it, 0)).PlayerId == newPlayerId));
					UpdateMainZone(PointsTreeView);
				}
			}
			catch (Exception ex)
			{
				AppCMS.ReportCommonError(ex, "Во время выполнения операции добавления произошла ошибка: ", true, true);
			}
		}

		protected void OnBtnToggleReqFilterToggled(object sender, EventArgs e)
		{
			// The toggle state is read by the filter objects themselves, so re-running the visible
			// function is all that is needed.
			_mainViewFilter.Refilter();
		}

		protected void OnBtnToggleWarningPlayerFilterToggled(object sender, EventArgs e)
		{
			_mainViewFilter.Refilter();
		}

		/// <summary>
		/// Clears the saved expansion list too, so later rebuilds and a cleared search leave every
		/// group collapsed.
		/// </summary>
		protected void OnCollapseAllButtonClicked(object sender, EventArgs e)
		{
			PointsTreeView.CollapseAll();
			_groupsExpand.Clear();
		}

		/// <summary>
		/// Only a player row can be a source. A group or an empty selection leaves the previous
		/// clipboard untouched.
		/// </summary>
		protected void OnCopyBgMusicActivated(object sender, EventArgs e)
		{
			var selected = GetSelectedNode();
			if (selected == null || selected.PlayerId == Guid.Empty)
				return;
			_playerClipboard = new PlayerClipboard(selected.PlayerId);
		}

		/// <summary>
		/// Copies the BundleIDs of the selected player's reels that are not archived. Groups cannot
		/// reach this item, because the right-click handler makes Copy insensitive for them.
		/// </summary>
		protected void OnCopyReels_All_Activated(object sender, EventArgs e)
		{
			var selected = GetSelectedNode();
			if (selected != null)
			{
				var reels =
					AppCMS.Db.Reels.GetReelRecordsByPlayer(selected.PlayerId)
						.Where(x => x.Archived == false)
						.Select(x => x.BundleID)
						.ToList();
				// An empty result clears the clipboard instead of storing an empty list, which
				// also disables Paste.
				_clipboard = reels.Count > 0 ? new BundleClipboard(selected, reels) : null;
			}
		}

		/// <summary>
		/// Lets the user choose reels from the player's zone with Z equal to 100 and stores the
		/// choice. First throws InvalidOperationException when the player has no such zone.
		/// </summary>
		protected void OnCopyReels_Select_Activated(object sender, EventArgs e)
		{
			var node = GetSelectedNode();
			if (node != null)
			{
				var zone = AppCMS.Db.Players.GetZones(node.PlayerId).First(z => z.Z == 100);
				var bundleSelectWindow = new BundleSelectWindow(zone.ZoneID);
				var result = bundleSelectWindow.Run();
				if (result == (int) Gtk.ResponseType.Ok)
				{
					var selectedReels = bundleSelectWindow.Selected.ToList();
					// Cancelling, or confirming with nothing selected, keeps the previous
					// clipboard.
					if (selectedReels.Count > 0)
					{
						_clipboard = new BundleClipboard(node, selectedReels);
					}
				}
				bundleSelectWindow.HideAll();
			}
		}

		/// <summary>
		/// Loads the pane for the current selection and stops the GTK main loop. Setting RetVal to
		/// true stops GTK's default handling of the close request.
		/// </summary>
		protected void OnDeleteEvent(object sender, DeleteEventArgs a)
		{
			UpdateMainZone(PointsTreeView);
			Application.Quit();
			a.RetVal = true;
		}

		protected void OnExpandAllButtonClicked(object sender, EventArgs e)
		{
			PointsTreeView.ExpandAll();
		}

		protected void OnFullDeleteActionActivated(object sender, EventArgs e)
		{
			FullDeleteGroupOrPlayer();
		}

		/// <summary>
		/// Regenerates playlists for the selected player or group while a wait indicator with a
		/// message is shown. A failure inside the operation is caught, returned as a value and
		/// thrown again here on the calling side.
		/// </summary>
		protected void OnGeneratePlaylistsActivated(object sender, EventArgs e)
		{
			var point = GetSelectedNode();
			if (point == null)
			{
				return;
			}
			Exception regenException = WaitOperationInvoker.InvokeOperation(
				() =>
				{
					try
					{
						GeneratePlaylistForNode(point);
						return null;
					}
					catch (Exception ex)
					{
						return ex;
					}
				}, "Перегенерация программы...");
			if (regenException != null)
			{
				throw regenException;
			}
		}

		/// <summary>
		/// Moves a player or a group to a destination chosen in a dialog, reassigns clients,
		/// refreshes the client data and reselects the moved node in the rebuilt tree.
		/// </summary>
		protected void OnMovePlayerActivated(object sender, EventArgs e)
		{
			var nodeToMove = GetSelectedNode();
			// A row with neither id set is neither a group nor a player, so there is nothing to
			// move.
			if (nodeToMove == null || (nodeToMove.PointId == Guid.Empty && nodeToMove.PlayerId == Guid.Empty))
				return;

			var moveDialogModel = new MovePlayerDialogModel {NodeToMove = nodeToMove};
			var dialog = new MovePlayerDialog(moveDialogModel);
			var result = dialog.Run();
			if (result == (int) Gtk.ResponseType.Ok)
			{
				// The destination group's client is resolved, or the user is asked for one.
				// Without a client the move is abandoned after the dialog.
				var clientId = GetClientByGroupId(moveDialogModel.DestinationPointId);
				if(clientId == null)
					return;

				if (nodeToMove.PlayerId != Guid.Empty)
				{
					AppCMS.Db.Players.MovePlayer(nodeToMove.PlayerId, moveDialogModel.DestinationPointId, clientId.Value);
				}
				else
				{
					AppCMS.Db.PointsTree.MovePoint(nodeToMove.PointId, moveDialogModel.DestinationPointId);
					// When a group moves, every player in it and in every descendant group is moved
					// to the destination's client as well.
					nodeToMove.GetAllDescendants().Concat(new[] {nodeToMove})
						.Where(node => node.PointId != Guid.Empty)
						.SelectMany(point => AppCMS.Db.Players.GetChildrenPlayers(point.PointId))
						.ToList().ForEach(player => AppCMS.Db.Players.ChangeClient(player.PlayerID, clientId.Value));
				}
				// Refreshes AppCMS.Cm after the database changes, because client-to-group links
				// may have changed.
				AppCMS.Cm.Update();

				// The search text is cleared so the moved node cannot be hidden by the filter when
				// it is reselected. Clearing it also fires OnPlayerFilterEntryChanged.
				PlayerFilterEntry.Text = string.Empty;
				FillTree();

				// The node is matched on both ids, because a group and a player can each have one
				// empty id.
				var treeIter = Enumerate(_pointsTree).Select(it => new {Iter = it, Node = (PointTreeNode) _pointsTree.GetValue(it, 0)}).
					FirstOrDefault(item => item.Node.PlayerId == nodeToMove.PlayerId && item.Node.PointId == nodeToMove.PointId);
				if (treeIter != null)
				{
					ExpandAndSelectIter(_pointsTree, PointsTreeView, treeIter.Iter);
				}
			}
		}
		//Вставить музыку
		protected void OnPasteBgMusicActivated(object sender, EventArgs e)
		{
			// Pastes the copied background-music schedule into the selected player, or into every
			// player below a selected group, on a background task. The main window stays
			// insensitive until the task ends.
			var node = GetSelectedNode();
			if (node == null || _playerClipboard == null)
				return;

			AppCMS.MainWin.Sensitive = false;

			_logger.Info("Вставка расписания фоновых роликов...");

			// LongRunning asks the default scheduler for a dedicated thread, because the copy
			// makes many database calls. _playerClipboard is read when the task starts.
			var pasteBgMusicTask = Task.Factory.StartNew(() => PasteBgMusic(_playerClipboard.SelectedPlayerId, node),
				System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			// Exactly one of the two continuations runs, depending on how the task ended. Each
			// re-enables the window through Application.Invoke, because they run off the GTK
			// thread.
			pasteBgMusicTask.ContinueWith(_ =>
				{
					_logger.Info("Вставка расписания фоновых роликов завершена");
					Application.Invoke((a, b) => AppCMS.MainWin.Sensitive = true);
				}, TaskContinuationOptions.OnlyOnRanToCompletion);

			pasteBgMusicTask.ContinueWith(_ =>
				{
					_logger.Info("Ошибка в процессе вставки расписания фоновых роликов");
					Application.Invoke((a, b) =>
						{
							AppCMS.MainWin.Sensitive = true;
							AppCMS.ReportError(pasteBgMusicTask.Exception, false);
						});
				}, TaskContinuationOptions.OnlyOnFaulted);

			// Runs right after the task is started, not after it finishes, so the pane is reloaded
			// before the paste has completed.
			UpdateMainZone(PointsTreeView);
		}
		//Вставить ролики
		protected void OnPasteReelsActivated(object sender, EventArgs e)
		{
			// Loads the clipboard reels into the selected node, then reloads the right pane. The
			// clipboard is kept, so the same reels can be pasted into several nodes.
			var node = GetSelectedNode();
			if (node != null && _clipboard != null)
			{
				node.LoadReelsFromByBundle(_clipboard.Node, _clipboard.Bundles);
				UpdateMainZone(PointsTreeView);
			}
		}

		protected void OnPlayerFilterButtonClicked(object sender, EventArgs e)
		{
			PlayerFilterEntry.Text = string.Empty;
		}

		/// <summary>
		/// Re-applies the search while keeping the selection. The selected path is stored in store
		/// coordinates before Refilter, because filter paths change when rows appear or vanish.
		/// </summary>
		protected void OnPlayerFilterEntryChanged(object sender, EventArgs e)
		{
			TreePath path = null;
			TreeIter selectedIter;
			if (PointsTreeView.Selection.GetSelected(out selectedIter))
			{
				path = PointsTreeView.Model.GetPath(selectedIter);
				path = _mainViewFilter.ConvertPathToChildPath(path);
			}


			_mainViewFilter.Refilter();
			if (string.IsNullOrEmpty(PlayerFilterEntry.Text))
			{
				// CollapseAll fires RowCollapsed, and with empty search text that handler removes
				// ids from _groupsExpand. So the list is copied first and put back before the
				// saved groups are re-expanded.
				var expanded = new List<Guid>(_groupsExpand);
				PointsTreeView.CollapseAll();
				_groupsExpand = new List<Guid>(expanded);
				PointsTreeView.Model.Foreach(GroupsExpand);
			}
			else
			{
				// While a search is active every row is expanded so matches are visible.
				// RowExpanded ignores these expansions because the text is not empty.
				PointsTreeView.ExpandAll();
			}
			if (path != null)
			{
				// ConvertChildPathToPath gives null when the former selection is now filtered out,
				// and then no row is selected.
				path = _mainViewFilter.ConvertChildPathToPath(path);
				if (path != null)
				{
					PointsTreeView.ExpandToPath(path);
					PointsTreeView.Selection.SelectPath(path);
					PointsTreeView.ScrollToCell(path, PointsTreeView.GetColumn(0), false, 0, 0);
				}
			}
		}

		/// <summary>
		/// Connected before the tree view's own handler, so on a right click the selection read
		/// here is the one that existed before the click.
		/// </summary>
		[GLib.ConnectBefore]
		protected void OnPointsTreeViewButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			if (args.Event.Button == 3)
			{
				if (_trashViewActivated)
				{
					_trashMenu.ShowAll();
					_trashMenu.Popup();
				}
				else
				{
					var point = GetSelectedNode();
					if (point != null)
					{
						// Copy is offered only for players, while each Paste item depends on its
						// own clipboard being filled.
						var ispoint = point.PlayerId == Guid.Empty;
						_copyReelsItem.Sensitive = !ispoint;
						_pasteReelsItem.Sensitive = _clipboard != null;
						_pasteBgMusicItem.Sensitive = _playerClipboard != null;
						_rmbMenu.ShowAll();
						_rmbMenu.Popup();
					}
				}
			}
		}

		/// <summary>
		/// A left-button release loads the pane for the row under the new selection. Other buttons
		/// are ignored.
		/// </summary>
		protected void OnPointsTreeViewButtonReleaseEvent(object o, ButtonReleaseEventArgs args)
		{
			var tree = o as Gtk.TreeView;
			if (tree != null && args.Event.Button == 1)
				UpdateMainZone(tree);
		}

		protected void OnPointsTreeViewCursorChanged(object sender, EventArgs e)
		{
		}

		protected void OnPointsTreeViewKeyPressEvent(object sender, KeyPressEventArgs args)
		{
			if (args.Event.Key == Gdk.Key.Delete)
			{
				DeleteGroupOrPlayer();
			}
		}

		protected void OnPointsTreeViewRowActivated(object sender, RowActivatedArgs args)
		{
			var tree = (Gtk.TreeView) sender;
			UpdateMainZone(tree);
		}

		/// <summary>
		/// Expansion changes are recorded only while no search is active, so expansions forced by a
		/// search do not survive it.
		/// </summary>
		protected void OnPointsTreeViewRowCollapsed(object o, RowCollapsedArgs args)
		{
			if (!string.IsNullOrEmpty(PlayerFilterEntry.Text))
			{
				return;
			}
			// The cast assumes the row holds a PointTreeNode, which every row built by
			// FillStructure does.
			var point = (PointTreeNode) PointsTreeView.Model.GetValue(args.Iter, 0);
			if (_groupsExpand.Contains(point.PointId))
				_groupsExpand.Remove(point.PointId);
		}

		protected void OnPointsTreeViewRowExpanded(object o, RowExpandedArgs args)
		{
			if (!string.IsNullOrEmpty(PlayerFilterEntry.Text))
			{
				return;
			}
			var point = (PointTreeNode) PointsTreeView.Model.GetValue(args.Iter, 0);
			if (!_groupsExpand.Contains(point.PointId))
				_groupsExpand.Add(point.PointId);
		}

		//Обновить список плееров
		protected void OnRefreshActionActivated(object sender, EventArgs e)
		{
			// Clears the search, rebuilds and puts the search text back. Each text change fires
			// OnPlayerFilterEntryChanged: the first restores the saved expansion, and the second
			// re-applies the search to the fresh rows.
			var filter = PlayerFilterEntry.Text;
			PlayerFilterEntry.Text = string.Empty;
			_mainViewFilter.Refilter();
			UpdatePointsTree();
			PlayerFilterEntry.Text = filter;
			_mainViewFilter.Refilter();
			AppCMS.Cm.Update();
		}

		protected void OnRemovePlayerOrGroupActionActivated(object sender, EventArgs e)
		{
			DeleteGroupOrPlayer();
		}

		/// <summary>
		/// Renames the selected player or group after a permission check. The dialog is prefilled
		/// with the current name, and nothing is saved if the name is blank or unchanged.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "PlayersResource", Operation = "Rename")]
		protected void OnRenamePlayerOrGroupActivated(object sender, EventArgs e)
		{
			// The imperative Demand throws a SecurityException when the configured claims
			// authorization manager denies Rename on PlayersResource, before any dialog opens.
			new ClaimsPrincipalPermission("PlayersResource", "Rename").Demand();
			var node = GetSelectedNode();
			if (node != null)
			{
				string newName;
				var response = ShowNameEntryWindow("Переименование плеера или группы", node.Name, out newName);
				if (response == Gtk.ResponseType.Ok && !string.IsNullOrWhiteSpace(newName))
				{
					if (newName != node.Name)
					{
						SetNodeName(node, newName);
					}
				}
			}
		}
		protected void OnRestorePlayerActionActivated(object sender, EventArgs e)
		{
			RestoreGroupOrPlayer();
		}

		/// <summary>
		/// Switches between the normal tree and the recycle bin, rebuilds the tree with the other
		/// set of players and refreshes the client data. CrmDataProvider is refreshed only when one
		/// is configured.
		/// </summary>
		protected void OnUndeleteActionActivated(object sender, EventArgs e)
		{
			_trashViewActivated = !_trashViewActivated;
			UpdatePointsTree();
			AppCMS.Cm.Update();
			if (AppCMS.CrmDataProvider != null)
			{
				AppCMS.CrmDataProvider.Refresh();
			}
		}

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Log rows are appended here from elsewhere. The constructor's RowChanged handlers mirror
		/// each row to labelLog and scroll textViewLog to it.
		/// </summary>
		private readonly ListStore _logsStore = new ListStore(typeof (string));

		/// <summary>
		/// Stock icon names listed by position, with an empty first entry.
		/// </summary>
		private readonly string[] _statusGroupIcons = new []
			                                              {
			                                                  string.Empty,
															  "cms-group-ok",
															  "cms-unhandled-req",
															  "cms-group-warning",
															  "cms-group-error"};

		private readonly string[] _statusIcons = new[]
			                                              {
			                                                  string.Empty,
															  "cms-node-ok",
															  "cms-unhandled-req",
															  "cms-group-warning",
															  "cms-node-warning"};

		/// <summary>
		/// Drag-and-drop target description that names PointsTreeView with info value 1 and limits
		/// the drag to the same widget.
		/// </summary>
		private readonly TargetEntry[] _targetTable = new[]
		{
			new TargetEntry("PointsTreeView", TargetFlags.Widget, 1)
		};
		#region FilterWidget

		/// <summary>
		/// Extra condition set by the filter widget and ANDed with the text search in FilterNode.
		/// It starts as an AllFilter.
		/// </summary>
		private IFilter _additionalFilter = new AllFilter();

		/// <summary>
		/// Stores the new filter and re-runs the visible function. The selection is kept the same
		/// way OnPlayerFilterEntryChanged keeps it, but the expansion state is not touched.
		/// </summary>
		private void FilterOnChanged(object sender, FilterEventArgs filterEventArgs)
		{
			_additionalFilter = filterEventArgs.Filter;
			
			TreePath path = null;
			TreeIter selectedIter;
			if (PointsTreeView.Selection.GetSelected(out selectedIter))
			{
				path = PointsTreeView.Model.GetPath(selectedIter);
				path = _mainViewFilter.ConvertPathToChildPath(path);
			}

			_mainViewFilter.Refilter();
			if (path != null)
			{
				path = _mainViewFilter.ConvertChildPathToPath(path);
				if (path != null)
				{
					PointsTreeView.ExpandToPath(path);
					PointsTreeView.Selection.SelectPath(path);
					PointsTreeView.ScrollToCell(path, PointsTreeView.GetColumn(0), false, 0, 0);
				}
			}
		}
		#endregion
		/// <summary>
		/// Copies the background-music schedule from srcPlayerId to one player, or recurses through
		/// a group's children. It runs on the paste task's background thread, so error dialogs are
		/// sent back to the GTK thread.
		/// </summary>
		private void PasteBgMusic(Guid srcPlayerId, PointTreeNode node)
		{
			var dstPlayerId = node.PlayerId;
			if (dstPlayerId == Guid.Empty)
			{
				foreach (var child in node.GetChildren())
				{
					PasteBgMusic(srcPlayerId, child);
				}
				return;
			}
			// When the source has extended playlists they are copied as a whole. Otherwise the
			// older zone-loop layout is copied instead.
			var playlists = AppCMS.Db.PlaylistExt.GetPlaylistByPlayer(srcPlayerId).ToList();
			if (playlists.Any())
			{
				var playlistReels = AppCMS.Db.PlaylistExt.GetReelsByPlayer(srcPlayerId).ToList();

				try
				{
					// The delete and all inserts share one transaction, so a failure part-way
					// leaves the target's previous playlists in place, as long as Transaction
					// rolls back on an exception.
					AppCMS.Db.Transaction("Paste background music",
						() =>
						{
							AppCMS.Db.PlaylistExt.DeleteForPlayer(dstPlayerId);
							foreach (var playlist in playlists)
							{
								// Each playlist is cloned for the target player, and its reels are
								// re-pointed to the new playlist's id, matched on the source
								// PlaylistID.
								var pls = new PlaylistData(playlist, dstPlayerId);
								AppCMS.Db.PlaylistExt.Update(pls);
								// The loop variable is copied into a local before being used in
								// the lambda.
								var plsCopy = playlist;
								foreach (var reel in playlistReels.Where(reel => reel.PlaylistID == plsCopy.PlaylistID))
								{
									AppCMS.Db.PlaylistExt.Update(new PlaylistReelData(reel, pls.PlaylistID));
								}
							}
							// The target's playlist is generated again from the copied data,
							// inside the same transaction.
							var plManager = new PlaylistExtManager(dstPlayerId);
							plManager.Generate();
						});
				}
				catch (Exception iex)
				{
					Application.Invoke((a, b) => AppCMS.ReportError(iex, true));
				}
			}
			else
			{
				// This branch is not inside a try, so an exception here faults the paste task and
				// is reported by the OnlyOnFaulted continuation.
				AppCMS.Db.Transaction("Paste background music old style",
					() =>
					{
						var srcZonesLoops = AppCMS.Db.Players.GetZones(srcPlayerId).ToList();
						foreach (var dstZone in AppCMS.Db.Players.GetZones(dstPlayerId).ToList())
						{
							// Only zones with Z equal to 0 or 1 are copied. Each one's loops are
							// replaced by those of the source zone with the same Z, and First
							// throws when the source lacks that zone.
							if (dstZone.Z == 0 || dstZone.Z == 1)
							{
								AppCMS.Db.ZoneLoops.DeleteForZone(dstZone.ZoneID);
								AppCMS.Db.ZoneLoops.CopyFromZone(dstZone.ZoneID, srcZonesLoops.First(z => z.Z == dstZone.Z).ZoneID);
							}
						}
					});
			}
		}

		/// <summary>
		/// Moves a player into destNode's group with an optional new client, then refreshes client
		/// data and the tree.
		/// </summary>
		private void ProcessMove(PointTreeNode nodeToMove, PointTreeNode destNode, Guid? newClientId)
		{
			AppCMS.Db.Players.MovePlayer(nodeToMove.PlayerId, destNode.PointId, newClientId);
			AppCMS.Cm.Update();
			UpdatePointsTree();
		}

		/// <summary>
		/// Cell data function for the licence icon. Expired takes precedence over Expiring when
		/// both flags are set, and clearing StockId leaves the cell empty.
		/// </summary>
		private void RenderLicensceIcon(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
			Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			var renderer = cell as Gtk.CellRendererPixbuf;
			if (renderer != null)
			{
				var nodeValue = (PointTreeNode) model.GetValue(iter, 0);
				if (nodeValue.Status.HasFlag(NodeStatus.Status.LicenseExpired))
				{
					renderer.StockId = "cms-license-expired";
				}
				else if (nodeValue.Status.HasFlag(NodeStatus.Status.LicenseExpiring))
				{
					renderer.StockId = "cms-license-expiring-warning";
				}
				else
				{
					renderer.StockId = null;
				}
			}
		}

		/// <summary>
		/// Cell data function for the node icon, checked in the order Ok, then Warning, then Error,
		/// so the first flag found decides. Rows with an empty PlayerId use the group icons and the
		/// rest use the node icons. Error maps to the group error icon in both branches.
		/// </summary>
		private void RenderPlayerIcon(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
			Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			var renderer = cell as Gtk.CellRendererPixbuf;
			if (renderer != null)
			{
				var nodeValue = (PointTreeNode) model.GetValue(iter, 0);
				if (nodeValue != null)
				{
					var isPlayer = nodeValue.PlayerId == Guid.Empty;

					if (isPlayer)
					{
						if (nodeValue.Status.HasFlag(NodeStatus.Status.Ok))
						{
							renderer.StockId = "cms-group-ok";
						}
						else if (nodeValue.Status.HasFlag(NodeStatus.Status.Warning))
						{
							renderer.StockId = "cms-group-warning";
						}
						else if (nodeValue.Status.HasFlag(NodeStatus.Status.Error))
						{
							renderer.StockId = "cms-group-error";
						}
						else
						{
							renderer.StockId = null;
						}
					}
					else
					{
						if (nodeValue.Status.HasFlag(NodeStatus.Status.Ok))
						{
							renderer.StockId = "cms-node-ok";
						}
						else if (nodeValue.Status.HasFlag(NodeStatus.Status.Warning))
						{
							renderer.StockId = "cms-node-warning";
						}
						else if (nodeValue.Status.HasFlag(NodeStatus.Status.Error))
						{
							renderer.StockId = "cms-group-error";
						}
						else
						{
							renderer.StockId = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the node's name, leaving the renderer unchanged for a row without a node.
		/// </summary>
		private void RenderPlayerText(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
			Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			var renderer = cell as Gtk.CellRendererText;
			if (renderer != null)
			{
				var nodeValue = (PointTreeNode) model.GetValue(iter, 0);
				if (nodeValue != null)
				{
					renderer.Text = nodeValue.Name;
				}
			}
		}

		/// <summary>
		/// Cell data function for the playlist icon. An expired playlist wins over an expiring one,
		/// and otherwise the cell is left blank.
		/// </summary>
		private void RenderPlaylistIcon(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
			Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			var renderer = cell as Gtk.CellRendererPixbuf;
			if (renderer != null)
			{
				var nodeValue = (PointTreeNode) model.GetValue(iter, 0);
				if (nodeValue.Status.HasFlag(NodeStatus.Status.PlaylistExpired))
				{
					renderer.StockId = "cms-playlist-expired";
				}
				else if (nodeValue.Status.HasFlag(NodeStatus.Status.PlaylistExpiring))
				{
					renderer.StockId = "cms-playlist-expiring-warning";
				}
				else
				{
					renderer.StockId = null;
				}
			}
		}

		/// <summary>
		/// Always sets the request icon to null, so this cell is drawn empty for every row.
		/// </summary>
		private void RenderRequestIcon(Gtk.TreeViewColumn column, Gtk.CellRenderer cell,
			Gtk.TreeModel model, Gtk.TreeIter iter)
		{
			var renderer = cell as Gtk.CellRendererPixbuf;

			if (renderer != null)
			{
				var nodeValue = (PointTreeNode) model.GetValue(iter, 0);
				renderer.StockId = null;
			}
		}

		#region RestoreGroupOrPlayer
		/// <summary>
		/// Trash-view handler for Restore. Only player rows are restored; a selected group is
		/// ignored.
		/// </summary>
		private void RestoreGroupOrPlayer()
		{
			TreeIter selectedIter;
			TreeModel selectedModel;
			PointsTreeView.Selection.GetSelected(out selectedModel, out selectedIter);

			if (selectedModel != null && !selectedIter.Equals(TreeIter.Zero))
			{
				var selectedNode = selectedModel.GetValue(selectedIter, 0) as PointTreeNode;
				if (selectedNode != null)
				{
					var iterToRestore = _mainViewFilter.ConvertIterToChildIter(selectedIter);
					if (selectedNode.PlayerId != Guid.Empty)
					{
						RestorePlayer(_pointsTree, iterToRestore, selectedNode);
					}
				}
			}
		}
		#endregion

		#region RestorePlayer
		/// <summary>
		/// Restores one player from the recycle bin after confirmation, following the same steps as
		/// DeletePlayer. The next sibling, previous sibling or parent becomes the selection, the
		/// row is removed, the database is updated and the tree is reloaded.
		/// </summary>
		private void RestorePlayer(Gtk.TreeStore model, Gtk.TreeIter iterToRestore, PointTreeNode node)
		{
			var cd =
				new Gtk.MessageDialog(this, Gtk.DialogFlags.Modal, Gtk.MessageType.Question, Gtk.ButtonsType.YesNo,
					"Действительно восстановить плеер {0}?", new object[] {node.Name});
			var result = (Gtk.ResponseType) cd.Run();
			cd.Destroy();
			if (result == Gtk.ResponseType.Yes)
			{
				var iter = iterToRestore;
				if (!model.IterNext(ref iter))
				{
					iter = iterToRestore;
					if (!TreeStoreExtensions.IterPrevious(model, ref iter))
					{
						model.IterParent(out iter, iterToRestore);
					}
				}
				model.Remove(ref iterToRestore);
				try
				{
					// Because the trash view only lists recycled players, the restored player
					// disappears from this view and shows up again in the normal one.
					AppCMS.Db.Players.Restore(node.PlayerId);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
				PointsTreeView.Selection.SelectPath(model.GetPath(iter));
				PointsTreeView.ActivateRow(model.GetPath(iter), PointsTreeView.Columns[0]);
				UpdatePointsTree();
			}
		}
		#endregion

		//Обновление имени
		private void SetNodeName(PointTreeNode node, string newName)
		{
			// Renames a group or a player in memory and in the database, then reloads the tree and
			// the right pane. A database error is reported without ending the program.
			if (node != null)
			{
				if (!string.IsNullOrWhiteSpace(newName))
				{
					var oldName = node.Name;
					// The in-memory name changes before the database call. The reload that follows
					// brings back the stored name if the update failed.
					node.Name = newName;
					try
					{
						// A row with neither id set gets its new name in memory only. Nothing is
						// written for it.
						if (node.PlayerId == Guid.Empty)
						{
							if (node.PointId != Guid.Empty)
							{
								var rmessage = string.Format("Переименование группы {0} в {1}", oldName, newName);
								_logger.Info(rmessage);
								_logger.Debug("Renaming group [{0}] {1}=>{2}", node.PointId, oldName, newName);
								// Groups
								AppCMS.Db.PointsTree.UpdateName(node.PointId, node.Name);
								_logger.Debug("Renaming group [{0}] done", node.PointId);
								rmessage = string.Format("Переименование группы {0} в {1} завершено", oldName, newName);
								_logger.Info(rmessage);
							}
						}
						else
						{
							// Players
							var rmessage = string.Format("Переименование плеера {0} в {1}", oldName, newName);
							_logger.Info(rmessage);
							_logger.Debug("Renaming player [{0}] {1}=>{2}", node.PlayerId, oldName, newName);
							AppCMS.Db.Players.UpdatePlayerName(node.PlayerId, node.Name);
							_logger.Debug("Renaming player [{0}] done", node.PlayerId);
							rmessage = string.Format("Переименование плеера {0} в {1} завершено", oldName, newName);
							_logger.Info(rmessage);
						}
						UpdatePointsTree();
						UpdateMainZone(PointsTreeView);
					}
					catch (DbException ex)
					{
						AppCMS.ReportError(ex, false);
					}
				}
			}
		}

		
		/// <summary>
		/// Shows a modal dialog with one text field prefilled with the trimmed current text. It
		/// returns the dialog's response together with the trimmed result, but gives Cancel
		/// whenever the result is blank, whatever button was pressed.
		/// </summary>
		private Gtk.ResponseType ShowNameEntryWindow(string windowTitle, string entryText, out string newText)
		{
			if (!string.IsNullOrWhiteSpace(entryText))
				entryText = entryText.Trim();
			var dlg = new Gtk.Dialog(windowTitle, AppCMS.MainWin, Gtk.DialogFlags.Modal,
				Gtk.Stock.Ok, Gtk.ResponseType.Ok,
				Gtk.Stock.Cancel, Gtk.ResponseType.Cancel) {Resizable = false};

			var ent = new Gtk.Entry(entryText);
			// Validation runs on every keystroke and once right away, so a blank starting value
			// opens with the button already disabled.
			ent.Changed += (sender, e) => CheckEntry(dlg, ent);
			CheckEntry(dlg, ent);
			// The field is sized to the starting text, so "Main hall" gives a width of 9
			// characters.
			if (entryText != null)
				ent.WidthChars = entryText.Length;
			dlg.VBox.Add(ent);
			dlg.VBox.PackStart(ent, true, true, 1);
			dlg.ShowAll();
			var response = (Gtk.ResponseType) dlg.Run();
			newText = ent.Text.Trim();
			dlg.Destroy();
			if(string.IsNullOrWhiteSpace(newText))
				return Gtk.ResponseType.Cancel;
			return response;
		}

		#region ShowStatus
		/// <summary>
		/// Foreach callback that counts players only. One flagged Warning or Error counts as
		/// offline, any other counts as online, and returning false lets Foreach visit every row.
		/// </summary>
		private bool ShowStatusPayersStatusbar(Gtk.TreeModel model, Gtk.TreePath path, Gtk.TreeIter iters)
		{
			var nodeValue = (PointTreeNode) model.GetValue(iters, 0);
			if (nodeValue.PlayerId != Guid.Empty)
			{
				if (nodeValue.Status.HasFlag(NodeStatus.Status.Warning)
					|| nodeValue.Status.HasFlag(NodeStatus.Status.Error))
				{
					_offline++;
				}
				else
				{
					_online++;
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Replaces the right half of MainZone with a pane for the selected row. A player gets a
		/// PlayerWidget, which is reused when it already shows this same node. A group gets a
		/// ClientWidget when clients are enabled. With no match or no selection, the current pane
		/// stays.
		/// </summary>
		private void UpdateMainZone(Gtk.TreeView tree)
		{
			Gtk.Widget wzone = null;
			TreeIter iter;
			TreeModel model = tree.Model;

			if (tree.Selection.GetSelected(out iter))
			{
				
				var nodeValue = model.GetValue(iter, 0) as PointTreeNode;
				if (nodeValue != null && nodeValue.PlayerId != Guid.Empty)
				{
					var pw = MainZone.Child2 as PlayerWidget;
					if (pw != null)
					{
						// The comparison with the shown widget's Point avoids rebuilding the
						// player pane when the same node is clicked again.
						if (pw.Point != nodeValue)
						{
							var rmessage = string.Format("Загрузка плеера {0}", nodeValue.Name);
							_logger.Info(rmessage);
							_logger.Debug("Loading player info {0} [ID:{1}]", nodeValue.Name, nodeValue.PlayerId);
							wzone = new PlayerWidget(nodeValue);
							rmessage = string.Format("Загрузка плеера {0} завершена", nodeValue.Name);
							_logger.Info(rmessage);
							_logger.Debug("Loading player info {0} [ID:{1}] done", nodeValue.Name, nodeValue.PlayerId);
						}
					}
					else
					{
						var rmessage = string.Format("Загрузка плеера {0}", nodeValue.Name);
						_logger.Info(rmessage);
						_logger.Debug("Loading player info {0} [ID:{1}]", nodeValue.Name, nodeValue.PlayerId);
						wzone = new PlayerWidget(nodeValue);
						rmessage = string.Format("Загрузка плеера {0} завершена", nodeValue.Name);
						_logger.Info(rmessage);
						_logger.Debug("Loading player info {0} [ID:{1}] done", nodeValue.Name, nodeValue.PlayerId);
					}
				}
				else if (AppCMS.EnableClients && nodeValue != null)
				{
					// Unlike the player pane, the client pane is rebuilt on every call for a
					// group.
					var rmessage = string.Format("Загрузка клиента {0}", nodeValue.Name);
					_logger.Info(rmessage);
					_logger.Debug("Loading client info {0} [ID:{1}]", nodeValue.Name, nodeValue.PlayerId);
					wzone = new ClientWidget(nodeValue);
					rmessage = string.Format("Загрузка клиента {0} завершена", nodeValue.Name);
					_logger.Info(rmessage);
					_logger.Debug("Loading client info {0} [ID:{1}] done", nodeValue.Name, nodeValue.PlayerId);
				}
			}
			if (wzone != null)
			{
				// The old pane is destroyed before the new one is added, because the second slot
				// of a paned container holds only one child.
				if (MainZone.Child2 != null)
				{
					MainZone.Child2.Destroy();
				}
				MainZone.Add2(wzone);
				MainZone.ShowAll();
			}
		}

		/// <summary>
		/// Looks up the client that owns the group. If none is found, a client selection dialog is
		/// shown and its ClientChanged event sets the result. Returns null when the dialog closes
		/// without a choice, and every caller then stops.
		/// </summary>
		private static Guid? GetClientByGroupId(Guid groupId)
		{
			var client = AppCMS.Cm.GetClientByGroupID(groupId);
			var clientId = client?.ClientID;
			if (clientId == null)
			{
				var clientDialog = new SelectClientDialog();
				clientDialog.ClientChanged += (s, eventArgs) => { clientId = eventArgs.Parameter; };
				clientDialog.Run();
				clientDialog.Destroy();
			}
			return clientId;
		}

		/// <summary>
		/// Creates the whole widget tree, registers the toolbar actions with their accelerators,
		/// shows the window and connects every event handler. The handlers are attached only after
		/// Show, so none of them runs during construction.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			UIManager = new Gtk.UIManager();
			var defaultGroup = new Gtk.ActionGroup("Default");
			cmsCreateNewPlayerAction = new Gtk.Action("cmsCreateNewPlayerAction", null, Catalog.GetString("Добавить плеер"), "cms-create-new-player");
			cmsCreateNewPlayerAction.IsImportant = true;
			cmsCreateNewPlayerAction.ShortLabel = Catalog.GetString("Новый плеер");
			defaultGroup.Add(cmsCreateNewPlayerAction, null);
			cmsRemoveAction = new Gtk.Action("cmsRemoveAction", null, Catalog.GetString("Удалить плеер или группу"), "cms-remove");
			// Accelerators are written as Mod2-prefixed keys, and the UIManager accel group is
			// attached to the window below.
			defaultGroup.Add(cmsRemoveAction, "<Mod2>Delete");
			cmsRefreshAction = new Gtk.Action("cmsRefreshAction", null, Catalog.GetString("Обновить список плееров"), "cms-refresh");
			defaultGroup.Add(cmsRefreshAction, "<Mod2>F5");
			cmsAddGroupAction = new Gtk.Action("cmsAddGroupAction", null, Catalog.GetString("Добавить группу"), "cms-add-group");
			cmsAddGroupAction.IsImportant = true;
			cmsAddGroupAction.ShortLabel = Catalog.GetString("Группа");
			defaultGroup.Add(cmsAddGroupAction, null);
			undeleteAction = new Gtk.ToggleAction("undeleteAction", null, null, "gtk-undelete");
			defaultGroup.Add(undeleteAction, null);
			cmsGroupWizardAction = new Gtk.Action("cmsGroupWizardAction", null, Catalog.GetString("Мастер добавления групп"), "cms-group-wizard");
			defaultGroup.Add(cmsGroupWizardAction, null);
			addPlayerWizardAction = new Gtk.Action("addPlayerWizardAction", null, Catalog.GetString("Мастер добавления плееров"), "cms-player-add");
			defaultGroup.Add(addPlayerWizardAction, null);
			newAction = new Gtk.Action("newAction", null, null, "gtk-new");
			defaultGroup.Add(newAction, null);
			generateReportAction = new Gtk.Action("generateReportAction", null, Catalog.GetString("Мастер генерации отчётов"), "generate-report");
			defaultGroup.Add(generateReportAction, null);
			UIManager.InsertActionGroup(defaultGroup, 0);
			AddAccelGroup(UIManager.AccelGroup);
			Name = "TorroRen.CMS.MainWindow";
			Title = Catalog.GetString("RMP CMS");
			Icon = Gdk.Pixbuf.LoadFromResource("TorroRen.CMS.main.png");
			WindowPosition = Gtk.WindowPosition.CenterOnParent;

			vbox1 = new Gtk.VBox();
			vbox1.Name = "vbox1";
			vbox1.Spacing = 6;

			notebook3 = new Gtk.Notebook();
			notebook3.CanFocus = true;
			notebook3.Name = "notebook3";
			notebook3.CurrentPage = 0;

			main = new Gtk.VBox();
			main.Name = "main";
			main.Spacing = 6;

			// The toolbar is built from UI markup. Each toolitem names an action registered above,
			// and the item order here is the order on screen.
			UIManager.AddUiFromString("<ui><toolbar name='toolbar1'><toolitem name='cmsCreateNewPlayerAction' action='cmsCreateNewPlayerAction'/><toolitem name='cmsAddGroupAction' action='cmsAddGroupAction'/><toolitem name='cmsRemoveAction' action='cmsRemoveAction'/><toolitem name='undeleteAction' action='undeleteAction'/><toolitem name='cmsGroupWizardAction' action='cmsGroupWizardAction'/><toolitem name='addPlayerWizardAction' action='addPlayerWizardAction'/><toolitem name='generateReportAction' action='generateReportAction'/><toolitem name='cmsRefreshAction' action='cmsRefreshAction'/></toolbar></ui>");
			toolbar1 = (Gtk.Toolbar) UIManager.GetWidget("/toolbar1");
			toolbar1.Name = "toolbar1";
			toolbar1.ShowArrow = false;
			toolbar1.ToolbarStyle = Gtk.ToolbarStyle.Icons;
			main.Add(toolbar1);
			var toolbarChild = (Gtk.Box.BoxChild) main[toolbar1];
			toolbarChild.Position = 0;
			toolbarChild.Expand = false;
			toolbarChild.Fill = false;

			MainZone = new Gtk.HPaned();
			MainZone.CanFocus = true;
			MainZone.Name = "MainZone";
			// The divider starts 488 pixels from the left.
			MainZone.Position = 488;

			vbox2 = new Gtk.VBox();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;

			hbox1 = new Gtk.HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			image1 = new Gtk.Image();
			image1.Name = "image1";
			image1.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-find", Gtk.IconSize.Menu);
			hbox1.Add(image1);
			var image1Child = (Gtk.Box.BoxChild) hbox1[image1];
			image1Child.Position = 0;
			image1Child.Expand = false;
			image1Child.Fill = false;

			PlayerFilterEntry = new Gtk.Entry();
			PlayerFilterEntry.CanFocus = true;
			PlayerFilterEntry.Name = "PlayerFilterEntry";
			PlayerFilterEntry.IsEditable = true;
			PlayerFilterEntry.InvisibleChar = '•';
			hbox1.Add(PlayerFilterEntry);
			((Gtk.Box.BoxChild) hbox1[PlayerFilterEntry]).Position = 1;

			PlayerFilterButton = new Gtk.Button();
			PlayerFilterButton.TooltipMarkup = "Очистить фильтр";
			PlayerFilterButton.CanFocus = true;
			PlayerFilterButton.Name = "PlayerFilterButton";
			PlayerFilterButton.UseUnderline = true;
			var clearImage = new Gtk.Image();
			clearImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-clear", Gtk.IconSize.Button);
			PlayerFilterButton.Image = clearImage;
			hbox1.Add(PlayerFilterButton);
			var filterButtonChild = (Gtk.Box.BoxChild) hbox1[PlayerFilterButton];
			filterButtonChild.Position = 2;
			filterButtonChild.Expand = false;
			filterButtonChild.Fill = false;

			vbox2.Add(hbox1);
			var hbox1Child = (Gtk.Box.BoxChild) vbox2[hbox1];
			hbox1Child.Position = 0;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;

			hbox2 = new Gtk.HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;

			ExpandAllButton = new Gtk.Button();
			ExpandAllButton.CanFocus = true;
			ExpandAllButton.Name = "ExpandAllButton";
			ExpandAllButton.UseUnderline = true;
			ExpandAllButton.FocusOnClick = false;
			ExpandAllButton.Relief = Gtk.ReliefStyle.None;
			ExpandAllButton.Label = Catalog.GetString("Развернуть");
			var expandImage = new Gtk.Image();
			expandImage.Pixbuf = Gdk.Pixbuf.LoadFromResource("TorroRen.CMS.plus-sign-24.png");
			ExpandAllButton.Image = expandImage;
			hbox2.Add(ExpandAllButton);
			var expandChild = (Gtk.Box.BoxChild) hbox2[ExpandAllButton];
			expandChild.Position = 0;
			expandChild.Expand = false;
			expandChild.Fill = false;

			CollapseAllButton = new Gtk.Button();
			CollapseAllButton.CanFocus = true;
			CollapseAllButton.Name = "CollapseAllButton";
			CollapseAllButton.UseUnderline = true;
			CollapseAllButton.FocusOnClick = false;
			CollapseAllButton.Relief = Gtk.ReliefStyle.None;
			CollapseAllButton.Label = Catalog.GetString("Свернуть");
			var collapseImage = new Gtk.Image();
			collapseImage.Pixbuf = Gdk.Pixbuf.LoadFromResource("TorroRen.CMS.minus-sign-24.png");
			CollapseAllButton.Image = collapseImage;
			hbox2.Add(CollapseAllButton);
			var collapseChild = (Gtk.Box.BoxChild) hbox2[CollapseAllButton];
			collapseChild.Position = 1;
			collapseChild.Expand = false;
			collapseChild.Fill = false;

			vbox2.Add(hbox2);
			var hbox2Child = (Gtk.Box.BoxChild) vbox2[hbox2];
			hbox2Child.Position = 1;
			hbox2Child.Expand = false;
			hbox2Child.Fill = false;

			GtkScrolledWindow = new Gtk.ScrolledWindow();
			GtkScrolledWindow.Name = "GtkScrolledWindow";
			GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			GtkScrolledWindow.BorderWidth = 3;

			PointsTreeView = new Gtk.TreeView();
			PointsTreeView.CanFocus = true;
			PointsTreeView.Name = "PointsTreeView";
			PointsTreeView.HeadersVisible = false;
			GtkScrolledWindow.Add(PointsTreeView);
			vbox2.Add(GtkScrolledWindow);
			((Gtk.Box.BoxChild) vbox2[GtkScrolledWindow]).Position = 2;

			StatusPlayersLabel = new Gtk.Label();
			StatusPlayersLabel.Name = "StatusPlayersLabel";
			StatusPlayersLabel.LabelProp = Catalog.GetString("label1");
			vbox2.Add(StatusPlayersLabel);
			var statusLabelChild = (Gtk.Box.BoxChild) vbox2[StatusPlayersLabel];
			statusLabelChild.Position = 3;
			statusLabelChild.Expand = false;
			statusLabelChild.Fill = false;

			// The tree pane does not grow when the window is resized, so extra width goes to the
			// right-hand pane.
			MainZone.Add(vbox2);
			((Gtk.Paned.PanedChild) MainZone[vbox2]).Resize = false;
			main.Add(MainZone);
			((Gtk.Box.BoxChild) main[MainZone]).Position = 1;

			vbox3 = new Gtk.VBox();
			vbox3.Name = "vbox3";
			vbox3.Spacing = 6;

			statusbar1 = new Gtk.Statusbar();
			statusbar1.Name = "statusbar1";
			statusbar1.Spacing = 6;
			vbox3.Add(statusbar1);
			var statusbarChild = (Gtk.Box.BoxChild) vbox3[statusbar1];
			statusbarChild.Position = 0;
			statusbarChild.Expand = false;
			statusbarChild.Fill = false;

			main.Add(vbox3);
			var vbox3Child = (Gtk.Box.BoxChild) main[vbox3];
			vbox3Child.Position = 2;
			vbox3Child.Expand = false;
			notebook3.Add(main);

			PlayersLabel = new Gtk.Label();
			PlayersLabel.Name = "PlayersLabel";
			PlayersLabel.LabelProp = Catalog.GetString("Плееры");
			notebook3.SetTabLabel(main, PlayersLabel);
			PlayersLabel.ShowAll();

			playlistwidget1 = new PlaylistWidget();
			playlistwidget1.Events = Gdk.EventMask.ButtonPressMask;
			playlistwidget1.Name = "playlistwidget1";
			notebook3.Add(playlistwidget1);
			((Gtk.Notebook.NotebookChild) notebook3[playlistwidget1]).Position = 1;

			PlaylistsLabel = new Gtk.Label();
			PlaylistsLabel.Name = "PlaylistsLabel";
			PlaylistsLabel.LabelProp = Catalog.GetString("Плейлисты");
			notebook3.SetTabLabel(playlistwidget1, PlaylistsLabel);
			PlaylistsLabel.ShowAll();

			playerstatwidget1 = new PlayerStatWidget();
			playerstatwidget1.Events = Gdk.EventMask.ButtonPressMask;
			playerstatwidget1.Name = "playerstatwidget1";
			notebook3.Add(playerstatwidget1);
			((Gtk.Notebook.NotebookChild) notebook3[playerstatwidget1]).Position = 2;

			PlayerStatLabel = new Gtk.Label();
			PlayerStatLabel.Name = "PlayerStatLabel";
			PlayerStatLabel.LabelProp = Catalog.GetString("Статистика плееров");
			notebook3.SetTabLabel(playerstatwidget1, PlayerStatLabel);
			PlayerStatLabel.ShowAll();

			clientswidget1 = new ClientsWidget();
			clientswidget1.WidthRequest = 400;
			clientswidget1.HeightRequest = 300;
			clientswidget1.Events = Gdk.EventMask.ButtonPressMask;
			clientswidget1.Name = "clientswidget1";
			notebook3.Add(clientswidget1);
			((Gtk.Notebook.NotebookChild) notebook3[clientswidget1]).Position = 3;

			ClientsLabel = new Gtk.Label();
			ClientsLabel.Name = "ClientsLabel";
			ClientsLabel.LabelProp = Catalog.GetString("Клиенты");
			notebook3.SetTabLabel(clientswidget1, ClientsLabel);
			ClientsLabel.ShowAll();

			vbox1.Add(notebook3);
			((Gtk.Box.BoxChild) vbox1[notebook3]).Position = 0;

			expander1 = new Gtk.Expander(null);
			expander1.CanFocus = true;
			expander1.Name = "expander1";

			GtkScrolledWindow7 = new Gtk.ScrolledWindow();
			GtkScrolledWindow7.Name = "GtkScrolledWindow7";
			GtkScrolledWindow7.ShadowType = Gtk.ShadowType.In;

			textViewLog = new Gtk.TreeView();
			textViewLog.HeightRequest = 150;
			textViewLog.CanFocus = true;
			textViewLog.Name = "textViewLog";
			GtkScrolledWindow7.Add(textViewLog);
			expander1.Add(GtkScrolledWindow7);

			GtkLabel21 = new Gtk.Label();
			GtkLabel21.Name = "GtkLabel21";
			GtkLabel21.LabelProp = Catalog.GetString("Лог работы");
			GtkLabel21.UseUnderline = true;
			expander1.LabelWidget = GtkLabel21;
			vbox1.Add(expander1);
			var expanderChild = (Gtk.Box.BoxChild) vbox1[expander1];
			expanderChild.Position = 1;
			expanderChild.Expand = false;

			labelLog = new Gtk.Label();
			labelLog.Name = "labelLog";
			labelLog.Xalign = 0f;
			vbox1.Add(labelLog);
			var labelLogChild = (Gtk.Box.BoxChild) vbox1[labelLog];
			labelLogChild.Position = 2;
			labelLogChild.Expand = false;

			// Child.ShowAll makes every widget built above visible before the default size is set
			// and the window is shown.
			Add(vbox1);
			if (Child != null)
			{
				Child.ShowAll();
			}
			DefaultWidth = 1096;
			DefaultHeight = 710;
			Show();

			// All handlers are connected here, after the widgets exist.
			DeleteEvent += OnDeleteEvent;
			cmsCreateNewPlayerAction.Activated += OnAddPlayerActionActivated;
			cmsRemoveAction.Activated += OnRemovePlayerOrGroupActionActivated;
			cmsRefreshAction.Activated += OnRefreshActionActivated;
			cmsAddGroupAction.Activated += OnAddGroupActionActivated;
			undeleteAction.Activated += OnUndeleteActionActivated;
			cmsGroupWizardAction.Activated += OnAddClientWizardActionActivated;
			addPlayerWizardAction.Activated += OnAddPlayerWizardActionActivated;
			generateReportAction.Activated += OnGenerateReportActionActivated;
			PlayerFilterEntry.Changed += OnPlayerFilterEntryChanged;
			PlayerFilterButton.Clicked += OnPlayerFilterButtonClicked;
			ExpandAllButton.Clicked += OnExpandAllButtonClicked;
			CollapseAllButton.Clicked += OnCollapseAllButtonClicked;
			PointsTreeView.ButtonPressEvent += OnPointsTreeViewButtonPressEvent;
			PointsTreeView.KeyPressEvent += OnPointsTreeViewKeyPressEvent;
			PointsTreeView.CursorChanged += OnPointsTreeViewCursorChanged;
			PointsTreeView.RowActivated += OnPointsTreeViewRowActivated;
			PointsTreeView.RowCollapsed += OnPointsTreeViewRowCollapsed;
			PointsTreeView.RowExpanded += OnPointsTreeViewRowExpanded;
			PointsTreeView.ButtonReleaseEvent += OnPointsTreeViewButtonReleaseEvent;
		}

	}
}
