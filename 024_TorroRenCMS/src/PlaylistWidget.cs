/*
 * Shows playlists as a two-level tree and lets the user edit them: bundles are the top-level rows
 * and their designs are the child rows, with a name column and a duration column. The constructor
 * builds the widgets, refreshes AppCMS.Bm, fills a TreeStore and wires drag-and-drop and a
 * right-click menu. Model column 0 holds the node object and column 1 holds its TimeSpan. Edits
 * change the store rows and node objects, then call AppCMS.Db or AppCMS.Bm, and a DbException from
 * those calls is passed to AppCMS.ReportError. Long jobs run on a pool thread or as a task while
 * the GTK loop is pumped by hand, so the window keeps redrawing. Update replaces the whole store,
 * so a TreeIter taken before it cannot be used after it.
 */
using BundleDownloader;
using BundleSettings;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using DesignUtils;
using Gdk;
using Gtk;
using NLog;
using System.Data.Common;
using System.Diagnostics;
using MediaBase.Core;
using DbLayer.DTO;
using EventHandlerExtensions;
using MediaBaseCommander;
using MediaBase.Core.Entities;
using System.IdentityModel.Services;
using System.Security.Permissions;

namespace TorroRen.CMS
{
	[System.ComponentModel.ToolboxItem(true)]
	public partial class PlaylistWidget : Gtk.Bin
	{
		/// <summary>
		/// Info numbers of the two drag targets in _targetTable. OnPlaylistTreeDragDataReceived
		/// switches on them to tell files dropped from outside (UriList, 0) from a row moved inside
		/// the tree (PlaylistItem, 1).
		/// </summary>
		enum TargetInfo
		{
			UriList,
			PlaylistItem,
		}

		/// <summary>
		/// Relative folder that CacheUri prefixes to the path of each remote media file it
		/// downloads.
		/// </summary>
		private const string BaseCachePath = "Cache";

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		private TreeViewColumn _nameColumn;
		private Menu _menu;

		/// <summary>
		/// Folder the file chooser opens in; it is replaced by the chooser's folder after each
		/// accepted selection.
		/// </summary>
		private string _lastFolder = string.Empty;

		/// <summary>
		/// TargetFlags.Widget limits the "PlaylistTree" target to drags inside this same widget,
		/// whose data is a row path string. "text/uri-list" accepts drops from other applications.
		/// </summary>
		readonly TargetEntry[] _targetTable = new[]
        {
			new TargetEntry("PlaylistTree", TargetFlags.Widget, (uint)TargetInfo.PlaylistItem), //can move inside. just dnd.
			new TargetEntry("text/uri-list", 0, (uint)TargetInfo.UriList) //will try to add files.
        };

		/// <summary>
		/// Order matters here. Build creates PlaylistTree and the actions. UpdateBundles(false)
		/// must run before FillTree reads AppCMS.Bm.Bundles. CreateRmbMenu must set _menu before
		/// the first right click reaches the handler.
		/// </summary>
		public PlaylistWidget()
		{
			Build();

			// findAction opens the media base commander, so its toolbar button is visible only
			// when AppCMS.EnableMediabase is set.
			findAction.VisibleHorizontal = AppCMS.EnableMediabase;

			AppCMS.Bm.UpdateBundles(false);

			FillTree();

			EnableDnD();
			CreateRmbMenu();

			PlaylistTree.ButtonPressEvent += PlaylistTreeOnButtonPressEvent;
		}

		/// <summary>
		/// ConnectBefore makes this handler run before the TreeView's own button handling.
		/// </summary>
		[GLib.ConnectBefore]
		void PlaylistTreeOnButtonPressEvent(object o, ButtonPressEventArgs args)
		{
			// The menu pops up on every right click, whatever row is under the pointer; its items
			// act on the current selection.
			if (args.Event.Button == 3) //3 is RMB
			{
				_menu.ShowAll();
				_menu.Popup();
			}
		}
			
		/// <summary>
		/// The tree is a drop target for both targets with copy or move, and a drag source started
		/// with the left button for move.
		/// </summary>
		private void EnableDnD()
		{
			Gtk.Drag.DestSet(PlaylistTree, DestDefaults.All, _targetTable, Gdk.DragAction.Copy | Gdk.DragAction.Move);
			Gtk.Drag.SourceSet(PlaylistTree, Gdk.ModifierType.Button1Mask, _targetTable, Gdk.DragAction.Move);
		}

		/// <summary>
		/// Only the source side is reset, with no button mask and no targets, so rows can no longer
		/// be dragged out; the destination set by EnableDnD stays as it was.
		/// </summary>
		private void DisableDnD()
		{
			Gtk.Drag.SourceSet(PlaylistTree, Gdk.ModifierType.None, null, Gdk.DragAction.Move);
		}

		/// <summary>
		/// force goes straight to UpdateBundles. FillTree then builds a new store and new columns,
		/// which drops the expansion state and the selection.
		/// </summary>
		void Update(bool force = false)
		{
			_logger.Info("Обновление плейлистов...");
			_logger.Debug("Updating playslists...");
			AppCMS.Bm.UpdateBundles(force);
			FillTree();
			int bundlesCount = AppCMS.Bm.Bundles.Count();
			string message = string.Format("Обновление плейлистов завершено. Загружено {0}", bundlesCount);
			_logger.Info(message);
			_logger.Debug("Loaded {0} playlists", bundlesCount);
		}

		/// <summary>
		/// The design branch negates the result when the sort order is descending. The GTK tree
		/// store reverses comparison results for a descending order itself, so the two cancel and
		/// designs keep ascending BundleOrder in both directions. Bundles compare by name and do
		/// flip. Example: BundleOrder 3 against 1 gives 2, so A sorts after B.
		/// </summary>
		static int BaseTreeNodeSortFunc(TreeModel model, TreeIter a, TreeIter b)
		{
			BaseTreeNode nodeA = (BaseTreeNode)model.GetValue(a, 0);
			BaseTreeNode nodeB = (BaseTreeNode)model.GetValue(b, 0);
			var designNodeA = nodeA as DesignTreeNode;
			var designNodeB = nodeB as DesignTreeNode;
			if (designNodeA != null && designNodeB != null)
			{
				//design sort
				int sortColumnId;
				SortType sortType;
				((TreeStore)model).GetSortColumnId(out sortColumnId, out sortType);
				int cmp = designNodeA.DesignData.BundleOrder - designNodeB.DesignData.BundleOrder;
				if (sortType == SortType.Descending)
				{
					cmp *= -1;
				}
				return cmp;
			}
			//bundle sort
			return string.Compare(nodeA.Name, nodeB.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Only nodes of the same runtime type are ordered by Duration; a bundle compared with a
		/// design gives 0. Example: designs of 00:03:00 and 00:02:30 give 1.
		/// </summary>
		static int BaseTreeNodeDurationSortFunc(TreeModel model, TreeIter a, TreeIter b)
		{
			BaseTreeNode nodeA = (BaseTreeNode)model.GetValue(a, 0);
			BaseTreeNode nodeB = (BaseTreeNode)model.GetValue(b, 0);
			int cmp = 0;
			if (nodeA.GetType() == nodeB.GetType())
			{	//BundleTreeNode == BundleTreeNode or DesignTreeNode == DesignTreeNode
				cmp = TimeSpan.Compare(nodeA.Duration, nodeB.Duration);
			}
			return cmp;
		}

		/// <summary>
		/// Each call builds a fresh store and fresh columns. The old columns are removed first so
		/// repeated calls do not stack duplicate columns.
		/// </summary>
		private void FillTree()
		{
			var playlistTree = new TreeStore(typeof(BaseTreeNode), typeof(TimeSpan));

			//clear columns
			foreach (TreeViewColumn column in PlaylistTree.Columns)
			{
				PlaylistTree.RemoveColumn(column);
			}

			//append columns
			//name
			_nameColumn = new TreeViewColumn { Title = "Название", Expand = true };
			var nameCell = new CellRendererText();
			_nameColumn.PackStart(nameCell, true);
			_nameColumn.SetCellDataFunc(nameCell, RenderPlaylistText);
			_nameColumn.SortIndicator = true;
			// SortColumnId 0 ties a click on this header to the sort function that FillTree
			// registers for id 0 on the store.
			_nameColumn.SortColumnId = 0;
			_nameColumn.SortOrder = SortType.Ascending;
			nameCell.Mode = CellRendererMode.Editable;
			PlaylistTree.AppendColumn(_nameColumn);

			//duration
			var durationColumn = new TreeViewColumn { Title = "Длительность" };
			// Editing is committed through OnDurationEdited. RenderTimeSpanText sets Editable
			// again for each row, so bundle rows cannot be edited.
			var durationCell = new CellRendererText() { Editable=true };
			durationCell.Edited += OnDurationEdited;
			durationColumn.PackStart(durationCell, true);
			durationColumn.SetCellDataFunc(durationCell, RenderTimeSpanText);
			durationColumn.SortIndicator = true;
			durationColumn.SortColumnId = 1;
			PlaylistTree.AppendColumn(durationColumn);

			
			FillModel(playlistTree);
			// The sort functions and the initial sort column are set on the store after it is
			// filled, so the rows are ordered once before the store is attached to the view.
			playlistTree.SetSortFunc(0, BaseTreeNodeSortFunc);
			playlistTree.SetSortFunc(1, BaseTreeNodeDurationSortFunc);
			playlistTree.SetSortColumnId(0, SortType.Ascending);
			// Drag-out is allowed only while the tree is sorted by name (id 0). Any other sort
			// column turns the drag source off.
			playlistTree.SortColumnChanged += (sender, e) =>
				{
					int sortId;
					SortType sortType;
					playlistTree.GetSortColumnId(out sortId, out sortType);
					if (sortId == 0)
					{
						//sorted by name - designs can be moved
						EnableDnD();
					}
					else
					{
						DisableDnD();
					}
				};
			PlaylistTree.Model = playlistTree;

			// FillModel adds only bundle rows. Design rows are added later by
			// LoadDesignsForBundle.
			PlaylistTree.CollapseAll();
		}

		/// <summary>
		/// Only design rows are handled. Text that TimeSpan.TryParse rejects, or a value equal to
		/// the current one, changes nothing. Example: "00:03:30" sets 3 minutes 30 seconds. If the
		/// call throws a DbException, the old duration is put back. Column 1 is then set from
		/// design.Duration either way, so the cell shows the value the node holds.
		/// </summary>
		void OnDurationEdited(object o, EditedArgs args)
		{
			TreeIter iter;
			if (PlaylistTree.Model.GetIter(out iter, new TreePath(args.Path)))
			{
				var design = PlaylistTree.Model.GetValue(iter, 0) as DesignTreeNode;
				TimeSpan newDuration;
				if (design != null && TimeSpan.TryParse(args.NewText, out newDuration))
				{
					if (design.Duration != newDuration)
					{
						TimeSpan oldDuration = design.Duration;
						design.Duration = newDuration;
						try
						{
							// The whole DesignData, with the new duration already in it, is passed
							// to AppCMS.Db.Designs.Insert.
							AppCMS.Db.Designs.Insert(design.DesignData);
						}
						catch (DbException ex)
						{
							design.Duration = oldDuration;
							AppCMS.ReportError(ex, false);
						}
						PlaylistTree.Model.SetValue(iter, 1, design.Duration);
					}
				}
			}
		}

		/// <summary>
		/// Bundle names are drawn red when IsPlaylistOutdated is set and green otherwise; design
		/// names are drawn black.
		/// </summary>
		private static void RenderPlaylistText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var renderValue = model.GetValue(iter, 0);

			var textRenderer = cell as CellRendererText;

			var baseNode = renderValue as BaseTreeNode;
			BundleTreeNode bundleNode = baseNode as BundleTreeNode;
			if (textRenderer != null)
			{

				if (bundleNode != null)
				{
					textRenderer.Foreground = bundleNode.IsPlaylistOutdated ? "red" : "green";
				}
				else
				{
					textRenderer.Foreground = "black";
				}

				textRenderer.Text = baseNode.Name;
			}
		}

		/// <summary>
		/// The renderer is shared by every row, so both branches must set the background and
		/// Editable. Hours come from TotalHours, so they can go past 23. Example: 1 day 2 h 5 min 9
		/// s shows as "26:05:09".
		/// </summary>
		private static void RenderTimeSpanText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var renderValue = model.GetValue(iter, 1);
			if (renderValue != null)
			{
				var textRenderer = cell as CellRendererText;
				var ts = (TimeSpan)renderValue;

				if (textRenderer != null)
				{
					textRenderer.Text = string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);

					if (model.GetValue(iter, 0) is BundleTreeNode)
					{
						textRenderer.CellBackground = "LightGray";
						textRenderer.Editable = false;
					}
					else
					{
						textRenderer.CellBackground = "White";
						textRenderer.Editable = true;
					}
				}
			}
		}

		/// <summary>
		/// Rows go under curBundle at positions 0, 1, 2 … in the order of bundle.Designs; the
		/// sorted store then places them by its sort function.
		/// </summary>
		private static void InsertDesigns(TreeStore playlistTree, BundleTreeNode bundle, TreeIter curBundle)
		{
			int current = 0;
			foreach (DesignTreeNode designToInsert in bundle.Designs)
			{
				playlistTree.InsertWithValues(curBundle, current++, designToInsert, designToInsert.Duration);
			}
		}

		/// <summary>
		/// Only top-level bundle rows are added, each with its Duration in column 1.
		/// </summary>
		private static void FillModel(TreeStore playlistTree)
		{
			foreach (var bundle in AppCMS.Bm.Bundles)
			{
				playlistTree.AppendValues(bundle, bundle.Duration);
			}
		}

		/// <summary>
		/// The selection data is read as UTF-8 text. For a file drop the whole text is parsed by a
		/// single UriBuilder. For an internal move the text is the path string made by
		/// OnPlaylistTreeDragDataGet. Example: "2:0" is the first design under the third bundle.
		/// </summary>
		void OnPlaylistTreeDragDataReceived(object o, DragDataReceivedArgs args)
		{
			var tree = o as TreeView;
			string file = new UTF8Encoding().GetString(args.SelectionData.Data);

			switch (args.Info)
			{
				case (uint)TargetInfo.UriList:
					Uri fUri;
					var myUri = new UriBuilder(file);
					fUri = myUri.Uri;
					ProcessGetUri(args, tree, fUri);
					break;
				case (uint)TargetInfo.PlaylistItem:
					TreeIter draggedIter;
					if (tree != null && tree.Model.GetIterFromString(out draggedIter, file))
					{
						ProcessMove(args, tree, draggedIter);
					}
					break;
			}
		}

		/// <summary>
		/// Runs on the source side after a move drop. By then the drop handler has filled a new row
		/// with the dragged design, so the original selected row is removed here, and only when it
		/// is a design. Remove moves source to the next sibling and returns false when none is
		/// left; the first child of the parent is used instead, so OrderRecalc still has a row
		/// under that bundle to start from.
		/// </summary>
		void OnPlaylistTreeDragDataDelete(object o, DragDataDeleteArgs args)
		{
			var tree = o as TreeView;
			TreeModel model = null;
			var source = new TreeIter();
			if (tree != null)
			{
				tree.Selection.GetSelected(out model, out source);
			}

			if (model != null && model.GetValue(source, 0) is DesignTreeNode)
			{
				TreeIter parent;
				model.IterParent(out parent, source);
				if (!((TreeStore)model).Remove(ref source))
				{
					model.IterNthChild(out source, parent, 0);
				}
				OrderRecalc(model, source);
			}
		}

		/// <summary>
		/// The selected row's path string is sent as 8-bit data under the first target of the drag
		/// context. OnPlaylistTreeDragDataReceived turns it back into an iter.
		/// </summary>
		void OnPlaylistTreeDragDataGet(object o, DragDataGetArgs args)
		{
			var tree = o as TreeView;
			TreeModel model = null;
			var source = new TreeIter();
			if (tree != null)
			{
				tree.Selection.GetSelected(out model, out source);
			}
			if (model != null)
			{
				args.SelectionData.Set(args.Context.Targets[0], 8, Encoding.UTF8.GetBytes(model.GetStringFromIter(source)));
			}
		}

		void OnPlaylistTreeKeyPressEvent(object o, KeyPressEventArgs args)
		{
			// The Delete key goes through DeletePlaylistItem, so its permission demand and the
			// confirmation for bundles apply here as well.
			if (args.Event.Key == Gdk.Key.Delete)
			{
				DeletePlaylistItem();
			}
		}

		void OnPlaylistTreeCursorChanged(object sender, EventArgs e)
		{
			var tree = sender as TreeView;
			// Cleared first, so design rows or an empty selection leave the players box empty.
			textviewLinkedPlayers.Buffer.Text = string.Empty;
			TreeModel model;
			TreeIter iter;
			if (tree != null && tree.Selection.GetSelected(out model, out iter))
			{
				BundleTreeNode bundleNode = model.GetValue(iter, 0) as BundleTreeNode;
				if (bundleNode != null)
				{
					// Designs are loaded on demand only when the media base is disabled. With it
					// enabled, bundle rows are not given design children here.
					if (!AppCMS.EnableMediabase)
					{
						LoadDesignsForBundle(tree, iter);	
					}
					textviewLinkedPlayers.Buffer.Text = bundleNode.GetLinkedPlayersNames(0);
				}
			}
		}

		/// <summary>
		/// AppCMS.Bm.LoadDesigns is called only when the bundle has no designs yet. Rows are
		/// inserted only when there are designs and the row has no children, so selecting the row
		/// again adds no duplicate rows. A bundle that stays empty calls LoadDesigns on each
		/// selection.
		/// </summary>
		private static void LoadDesignsForBundle(TreeView tree, TreeIter bundleIter)
		{
			TreeModel model = tree.Model;
			var bundleNode = model.GetValue(bundleIter, 0) as BundleTreeNode;
			if (bundleNode != null)
			{
				if (bundleNode.Designs.Count == 0)
				{
					AppCMS.Bm.LoadDesigns(bundleNode.BundleID);
				}

				if (bundleNode.Designs.Count != 0 && !model.IterHasChild(bundleIter))
				{
					InsertDesigns((TreeStore)model, bundleNode, bundleIter);
				}
			}
		}

		void OnAddActionActivated(object sender, EventArgs e)
		{
			AddPlaylist();
		}

		void OnRemoveActionActivated(object sender, EventArgs e)
		{
			DeletePlaylistItem();
		}
		
		void OnOpenActionActivated(object sender, EventArgs e)
		{
			AddTracksFromFiles();
		}

		/// <summary>
		/// A single file is added directly on the GTK thread. For several files, doAdds runs on a
		/// pool thread while this thread pumps GTK events. Each add is posted back with
		/// Application.Invoke and runs there, and the pool thread waits for it. Every add has no
		/// drag args, so GetDropTarget places it relative to the current selection.
		/// </summary>
		private void AddTracksFromFiles()
		{
			var chooser = new FileChooserDialog(
					"backend",
					"Добавить элемент",
					null,
					FileChooserAction.Open,
					Stock.Cancel, ResponseType.Cancel,
					Stock.Open, ResponseType.Accept)
				{
					SelectMultiple = true
				};
			chooser.SetCurrentFolder(_lastFolder);
			if (chooser.Run() == (int)ResponseType.Accept)
			{
				_lastFolder = chooser.CurrentFolder;
				string[] files = ChosenFiles(chooser);
				System.Action doAdds = () =>
				{
					foreach (string file in files)
					{
						Uri fUri = new Uri(file);
						if (files.Length > 1)
						{
							// On the pool thread each add is handed to the GTK main thread, which
							// runs it from the loop below, and the next one waits for it.
							var added = new System.Threading.ManualResetEvent(false);
							Application.Invoke((s, a) =>
							{
								try { ProcessGetUri(null, PlaylistTree, fUri); }
								finally { added.Set(); }
							});
							added.WaitOne();
							continue;
						}
						ProcessGetUri(null, PlaylistTree, fUri);
					}
				};
				if (files.Length > 1)
				{
					var waitWin = new WaitWindow(false);
					waitWin.Show();
					IAsyncResult res = doAdds.BeginInvoke(null, null);
					while (!res.IsCompleted)
					{
						while (Application.EventsPending())
						{
							Application.RunIteration();
						}
					}
					// EndInvoke rethrows on the GTK thread any exception that escaped doAdds.
					doAdds.EndInvoke(res);
					waitWin.Destroy();
				}
				else
				{
					doAdds();
				}
			}
			chooser.Destroy();
		}

		/// <summary>
		/// The native library names bind this call to GTK 2 on X11 and to GLib 2 builds with these
		/// file names.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("libgtk-x11-2.0.so.0")]
		static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);

		[System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
		static extern void g_slist_free(IntPtr list);

		/// <summary>
		/// The chosen files, read once from GTK's own list. FileChooser.Filenames of GTK# 2.12 hands back a
		/// list that its finalizer frees a second time, which aborts the program later.
		/// </summary>
		static string[] ChosenFiles(FileChooserDialog chooser)
		{
			// Walks the GSList that GTK returns. Each node holds its data pointer at offset 0 and
			// its next pointer at offset IntPtr.Size. FilenamePtrToStringGFree converts and frees
			// each string, and g_slist_free then frees only the list nodes.
			var files = new List<string>();
			IntPtr list = gtk_file_chooser_get_filenames(chooser.Handle);
			for (IntPtr node = list; node != IntPtr.Zero; node = System.Runtime.InteropServices.Marshal.ReadIntPtr(node, IntPtr.Size))
				files.Add(GLib.Marshaller.FilenamePtrToStringGFree(System.Runtime.InteropServices.Marshal.ReadIntPtr(node)));
			g_slist_free(list);
			return files.ToArray();
		}

		void OnFindActionActivated(object sender, EventArgs e)
		{
			_logger.Debug("OnFindActionActivated");
			CreateMbCommander();
		}

		/// <summary>
		/// Same format as RenderTimeSpanText: whole hours, then minutes and seconds, each at least
		/// two digits.
		/// </summary>
		static string FormatTimeSpan(TimeSpan timeSpan)
		{
			return string.Format("{0:00}:{1:00}:{2:00}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
		}

		/// <summary>
		/// The explicit Demand throws before any window opens when the check for the Edit operation
		/// fails. Nothing happens when no bundle or design row is selected. Two handlers carry the
		/// rest of the work. TracksRemoved removes tracks off the GTK thread and refreshes the
		/// view's totals. Closed writes the new duration when it changed, and asks about linked
		/// players when there are any. It then rebuilds the tree and selects the bundle's row
		/// again.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource="PlaylistsResource", Operation="Edit")]
		private void CreateMbCommander()
		{			
			new ClaimsPrincipalPermission("PlaylistsResource", "Edit").Demand();
			var bundle = GetSelectedBundle();

			if (bundle != null)
			{
				_logger.Debug("Selected bundle {0}({1})", bundle.Name, bundle.BundleID);

				// A URN that is not a Guid maps to Guid.Empty. Select is lazy, so the parsing
				// happens when GetModel enumerates the result.
				var presentedGuids = bundle.Designs
					.Select(x => Guid.TryParse(x.DesignData.URN, out var designId) ?
						designId : Guid.Empty);
					
				var model = MediaBaseCommanderModelCreator.GetModel(
					presentedGuids,
					bundle.BundleID,
					AppCMS.Db,
					AppCMS.Mediabase,
					null);

				var view = new MediaBaseCommander.MediaBaseCommanderView(bundle.Name);
				var presenter = new MediaBaseCommanderPresenter(model, view, AppCMS.BaseMediaUri, AppCMS.CustomPlayerPath);
				var treeModel = (TreeStore)PlaylistTree.Model;
				TreeIter selectionCursor;
				// The selection is captured now and restored after Closed, on the playlist's row in
				// the store that Update rebuilds.
				bool gotIter = PlaylistTree.Selection.GetSelected(out selectionCursor);

				// The main window is made insensitive while the removal runs on a pool thread. Any
				// exception is returned by doRemove rather than thrown, so the wait window is
				// destroyed and the window re-enabled before the error is reported.
				view.TracksRemoved += (sender, args) =>
				{
					string closingMessage = "Идёт удаление треков...";
					var waitWin = new WaitWindow(false) { Message = closingMessage };
					waitWin.ShowAll();
					AppCMS.MainWin.Sensitive = false;
					Func<Exception> doRemove = () =>
					{
						try
						{
							foreach (var track in args.Parameter)
							{
								track.Checked = false;
								model.RemoveTrack(track);
							}
							return null;
						}
						catch (Exception removeEx)
						{
							return removeEx;
						}
					};
					IAsyncResult res = doRemove.BeginInvoke(null, null);
					while (!res.IsCompleted)
					{
						while (Application.EventsPending())
						{
							Application.RunIteration();
						}
					}
					var ex = doRemove.EndInvoke(res);
					waitWin.Destroy();
					AppCMS.MainWin.Sensitive = true;

					view.PlaylistTracks = model.PlaylistTracks;
					view.TotalPlaylistTracksCount = model.PlaylistTracks.Count.ToString();
					// Durations are summed in milliseconds. Example: 180000 + 210000 ms gives
					// 390000 ms, shown as "00:06:30".
					TimeSpan ts = TimeSpan.FromMilliseconds(model.PlaylistTracks.Sum(x => x.Duration.TotalMilliseconds));
					view.TotalPlaylistTracksDuration = FormatTimeSpan(ts);

					if (ex != null)
					{
						AppCMS.ReportCommonError(ex, "Во время удаления треков произошла ошибка:\r\n", true, true);
					}
				};

				presenter.Closed += (s, a) =>
				{
					string closingMessage = string.Format("Обновление плейлиста {0} [{1}]...", bundle.Name, bundle.BundleID);
					_logger.Info(closingMessage);
					_logger.Debug("Updating playlist {0} [{1}]", bundle.Name, bundle.BundleID);
					// Nothing is written and no players are asked about unless the commander model
					// reports a change. The tree is rebuilt either way.
					if (model.IsChanged)
					{
						TimeSpan oldBundleTs = bundle.Duration;
						TimeSpan newBundleTs = TimeSpan.FromMilliseconds(model.PlaylistTracks.Sum(x => x.Duration.TotalMilliseconds));
						if (oldBundleTs != newBundleTs)
						{
							string oldBundleTsString = FormatTimeSpan(oldBundleTs);
							string newBundleTsString = FormatTimeSpan(newBundleTs);
							closingMessage = string.Format("Изменилась длительность плейлиста {0} [{1}]: {2} (была {3}. Треков добавлено {4}, удалено {5})", bundle.Name, bundle.BundleID, newBundleTsString, oldBundleTsString, model.AddedTracksCount, model.RemovedTracksCount);
							_logger.Info(closingMessage);
							_logger.Debug("Playlist {0} [{1}] duration changed: {2} (was {3}. Tracks added {4}, removed {5})", bundle.Name, bundle.BundleID, newBundleTsString, oldBundleTsString, model.AddedTracksCount, model.RemovedTracksCount);
							// The new total goes to AppCMS.Db.Bundles.UpdateDuration as whole
							// milliseconds cast to uint.
							AppCMS.Db.Bundles.UpdateDuration(bundle.BundleID, (uint)newBundleTs.TotalMilliseconds);
						}

						if (bundle.LinkedPlayersList.Count > 0)
						{
							var message = string.Format("Плейлист {0} был обновлён.\nПосле закрытия этого сообщения будет отображён список плееров, в программе которых используется этот плейлист.\nПожалуйста, выберите плееры, для которых требуется обновить программу и нажмите \"Ок\"\n", bundle.Name);
							var regenDialog = new Gtk.MessageDialog(null, DialogFlags.Modal, MessageType.Info, ButtonsType.Ok, message);
							regenDialog.Run();
							regenDialog.Destroy();
							ShowRegeneratePlaylistDialog();
							// The selector is not modal: every linked player is flagged for the
							// playlist update at once, whichever players the user picks there.
							AppCMS.Db.Players.SetUpdatesPlaylistsForBundle(bundle.BundleID);
						}
					}
					closingMessage = string.Format("Обновление плейлиста {0} [{1}] завершено", bundle.Name, bundle.BundleID);
					_logger.Info(closingMessage);
					_logger.Debug("Updating playlist {0} [{1}] done", bundle.Name, bundle.BundleID);
					//update tracks and selection
					Update(force: true);
					treeModel = (TreeStore)PlaylistTree.Model;
					selectionCursor = TreeIter.Zero;
					// Returning true stops Foreach at the first row whose BundleID matches.
					// selectionCursor stays TreeIter.Zero when no row matches.
					treeModel.Foreach((store, path, iter) =>
					{
						var node = store.GetValue(iter, 0) as BundleTreeNode;
						if (node != null && node.BundleID == bundle.BundleID)
						{
							selectionCursor = iter;
							return true;
						}
						return false;
					});
					if (gotIter && !selectionCursor.Equals(TreeIter.Zero))
					{
						PlaylistTree.Selection.SelectIter(selectionCursor);
						//expand selected row and focus it
						PlaylistTree.ActivateRow(treeModel.GetPath(selectionCursor), PlaylistTree.Columns[0]);
					}
				};
			}
		}

		/// <summary>
		/// iter is a struct passed by value, so advancing it does not move the caller's iter. The
		/// result is null when there is no next sibling or when that row holds no design.
		/// </summary>
		private static DesignTreeNode GetNextNode(TreeStore tree, TreeIter iter)
		{
			if (!tree.IterNext(ref iter))
			{
				return null;
			}
			return tree.GetValue(iter, 0) as DesignTreeNode;
		}

	    /// <summary>
	    /// GetDropTarget inserts an empty row at the drop point, and the dragged design fills it.
	    /// OnPlaylistTreeDragDataDelete later removes the original row. The design takes the
	    /// BundleOrder of the row now after it, or 0 when it is last. For a move inside one bundle,
	    /// the final numbering comes from OrderRecalc in the delete handler.
	    /// </summary>
	    void ProcessMove(DragDataReceivedArgs args, TreeView tree, TreeIter sourceElement)
		{
			BundleTreeNode nodeBundle;
			var model = tree.Model as TreeStore;
			TreeIter ourIter = GetDropTarget(args, tree, out nodeBundle);
			if (!ourIter.Equals(TreeIter.Zero) && model != null)
			{
				var design = model.GetValue(sourceElement, 0) as DesignTreeNode;
				if (design != null)
				{
					DesignTreeNode nextNode = GetNextNode(model, ourIter);
					bool isLast = nextNode == null;
					design.DesignData.BundleOrder = isLast ? 0 : nextNode.DesignData.BundleOrder;
					model.SetValue(ourIter, 0, design);
					model.SetValue(ourIter, 1, design.Duration);
					
					// Only a move to another bundle calls AppCMS.Db.Designs.UpdateBundle and moves
					// the node between bundle objects. Update then rebuilds the tree, so every
					// iter in use here is stale afterwards.
					if (design.DesignData.BundleID != nodeBundle.BundleID)
					{
						try
						{
							AppCMS.Db.Designs.UpdateBundle(design.DesignData, nodeBundle.BundleID);
							AppCMS.Bm.GetBundleByID(design.DesignData.BundleID).DeleteDesign(design);
							nodeBundle.AddDesign(design);
							OrderRecalc(model, ourIter);
							Update();
						}
						catch (DbException ex)
						{
							AppCMS.ReportError(ex, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// The row is added and selected before the Insert call. AppCMS.Bm.AddBundle runs only when
		/// Insert did not throw a DbException.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "PlaylistsResource", Operation = "Add")]
		private void AddPlaylist()
		{
			new ClaimsPrincipalPermission("PlaylistsResource", "Add").Demand();
			var model = (TreeStore)PlaylistTree.Model;
			TreeIter newIter = model.AppendNode();
			BundleTreeNode node = new BundleTreeNode();
			model.SetValue(newIter, 0, node);
			model.SetValue(newIter, 1, node.Duration);
			PlaylistTree.Selection.SelectIter(newIter);
			try
			{
				AppCMS.Db.Bundles.Insert(node.BundleID, node.Name);
				AppCMS.Bm.AddBundle(node);
				string message = string.Format("Добавлен плейлист {0} [{1}]", node.Name, node.BundleID);
				_logger.Info(message);
				_logger.Debug("Added playlist {0} [{1}]", node.Name, node.BundleID);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}
		}

		/// <summary>
		/// A bundle is deleted only after a Yes in the confirmation dialog. A design is deleted at
		/// once, with no question asked.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "PlaylistsResource", Operation = "Delete")]
		private void DeletePlaylistItem()
		{
			new ClaimsPrincipalPermission("PlaylistsResource", "Delete").Demand();
			TreeModel model;
			TreeIter iterToDelete;
			PlaylistTree.Selection.GetSelected(out model, out iterToDelete);
			var treeStore = (TreeStore)model;
			
			//Bundle node
			var bundle = treeStore.GetValue(iterToDelete, 0) as BundleTreeNode;
			if (bundle != null)
			{
				DeletePlaylist(treeStore, iterToDelete, bundle);
                string message = string.Format("Удалён плейлист {0} [{1}]", bundle.Name, bundle.BundleID);
                _logger.Info(message);
				_logger.Debug("Deleted playlist {0} [{1}]", bundle.Name, bundle.BundleID);
				return;
			}

			//Design node
			var design = treeStore.GetValue(iterToDelete, 0) as DesignTreeNode;
			if (design != null)
			{
				DeleteDesign(treeStore, iterToDelete, design);
			}
		}

	    /// <summary>
	    /// A remote absolute URI is downloaded into the local cache first, so the design is built
	    /// from a file URI. Without drag args the target comes from the selection. The design is
	    /// added to the bundle object before the row is filled, and then the row is expanded and
	    /// activated. OrderRecalc then renumbers the whole bundle, the new row included.
	    /// </summary>
	    void ProcessGetUri(DragDataReceivedArgs args, TreeView tree, Uri fUri)
		{
			if (!fUri.IsFile && fUri.IsAbsoluteUri)
			{
				fUri = CacheUri(fUri);
			}

			BundleTreeNode nodeBundle;
			var model = tree.Model as TreeStore;
			TreeIter ourIter = GetDropTarget(args, tree, out nodeBundle);
			if (!ourIter.Equals(TreeIter.Zero))
			{
				var design = new DesignTreeNode(
					DesignUtils.DesignUtils.CheckAndCreateDesign(AppCMS.Db, fUri, nodeBundle.BundleID));
				nodeBundle.AddDesign(design);
				if (model != null)
				{
					model.SetValue(ourIter, 0, design);
					model.SetValue(ourIter, 1, design.Duration);
					var path = model.GetPath(ourIter);
					PlaylistTree.ExpandToPath(path);
					PlaylistTree.ActivateRow(path, PlaylistTree.Columns[0]);
					OrderRecalc(model, ourIter);
				}
			}
		}

		private static Uri CacheUri(Uri mediaUri)
		{
			// The leading '/' is dropped from the URI path and "Cache" is put in front. Example: a
			// path of /media/a.mp4 gives Cache/media/a.mp4, which is then resolved with the
			// current directory as the base URI.
			string localFilePath = System.IO.Path.Combine(BaseCachePath, mediaUri.LocalPath.Remove(0, 1));
			var localUri = new Uri(new Uri(Directory.GetCurrentDirectory()), localFilePath);
			if (!Directory.Exists(System.IO.Path.GetDirectoryName(localUri.LocalPath)))
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localUri.LocalPath));
			}
			var waitWin = new WaitWindow(false);
			waitWin.Show();
			System.Threading.Tasks.Task download;
			using (var webClient = new WebClient())
			{
				// The download runs asynchronously while this loop pumps GTK events until it has
				// ended. A failed download is rethrown below, once the wait window is gone.
				download = webClient.DownloadFileTaskAsync(mediaUri, localUri.LocalPath);
				while (!download.IsCompleted)
				{
					while (Application.EventsPending())
					{
						Application.RunIteration();
					}
				}
			}
			waitWin.Destroy();
			// Rethrows the original download exception, if any, only after the wait window is
			// destroyed.
			download.GetAwaiter().GetResult();
			return localUri;
		}

		/// <summary>
		/// Returns the selected bundle, or the parent bundle when a design is selected, or null
		/// when nothing is selected.
		/// </summary>
		private BundleTreeNode GetSelectedBundle()
		{
			BundleTreeNode node = null;
			var store = (TreeStore)PlaylistTree.Model;
			TreeIter selectedIter;
			if (PlaylistTree.Selection.GetSelected(out selectedIter))
			{
				node = store.GetValue(selectedIter, 0) as BundleTreeNode;
				if (node == null)
				{
					TreeIter bundleIter;
					store.IterParent(out bundleIter, selectedIter);
					node = store.GetValue(bundleIter, 0) as BundleTreeNode;
				}
			}
			return node;
		}

		/// <summary>
		/// Returns the row to fill, and the bundle that gets it in nodeBundle. On a bundle row, its
		/// designs are loaded and a new first child is made. On a design row, a new row is made
		/// just before it and nodeBundle is its parent. With no target row, the new row goes after
		/// the last design of the last bundle, or becomes its first child. In an empty tree a new
		/// bundle is created and stored first. Only the branch marked empty bundle returns an
		/// existing row.
		/// </summary>
		static TreeIter GetDropTarget(DragDataReceivedArgs args, TreeView tree, out BundleTreeNode nodeBundle)
		{
			var insertedPosition = TreeIter.Zero;
			TreeIter curTreeIter;
			var treeStore = (TreeStore)tree.Model;
			bool getIter = false;
			if (args != null)
			{
				TreePath path;
				// The drop point is in widget coordinates, which include the column headers;
				// GetPathAtPos wants them relative to the rows.
				int rowsX, rowsY;
				// Without this conversion the header height would shift the hit test by a row or
				// more.
				tree.ConvertWidgetToBinWindowCoords(args.X, args.Y, out rowsX, out rowsY);
				if (tree.GetPathAtPos(rowsX, rowsY, out path))
				{
					getIter = treeStore.GetIter(out insertedPosition, path);
				}
			}
			else
			{
				getIter = tree.Selection.GetSelected(out insertedPosition);
			}

			if (getIter)
			{//target node selected
			 //Retrieve the iterator of the selected row
				object curNode = treeStore.GetValue(insertedPosition, 0);
				nodeBundle = curNode as BundleTreeNode;
				var design = curNode as DesignTreeNode;
				if (nodeBundle != null)
				{
					// Designs are loaded before the insert, so the new row is not mistaken for
					// existing children and a later load does not skip this bundle.
					LoadDesignsForBundle(tree, insertedPosition);
					//bundle
					curTreeIter = treeStore.InsertNode(insertedPosition, 0);
				}
				else if (design != null)
				{
					curTreeIter = treeStore.InsertNodeBefore(insertedPosition);
					var treeIter = new TreeIter();
					treeStore.IterParent(out treeIter, insertedPosition);
					nodeBundle = (BundleTreeNode)treeStore.GetValue(treeIter, 0);
				}
				else
				{
					//empty bundle
					curTreeIter = insertedPosition;
				}
			}
			else
			{//no item selected
				if (treeStore.GetIterFirst(out insertedPosition))
				{//tree isnt empty
				 //find last bundle
					TreeIter iBundle = insertedPosition;
					while (treeStore.IterNext(ref insertedPosition))
					{
						iBundle = insertedPosition;
					}
					insertedPosition = iBundle;
					nodeBundle = (BundleTreeNode)treeStore.GetValue(insertedPosition, 0);
					if (treeStore.IterHasChild(insertedPosition))
					{
						TreeIter lastDesign;
						// The last child index is the child count minus 1. Example: 4 designs give
						// index 3.
						treeStore.IterNthChild(out lastDesign, insertedPosition, treeStore.IterNChildren(insertedPosition) - 1);
						curTreeIter = treeStore.InsertNodeAfter(insertedPosition, lastDesign);
					}
					else
					{
						curTreeIter = treeStore.InsertNode(insertedPosition, 0);
					}
				}
				else
				{
					//no bundles 
					//need create and init
					insertedPosition = treeStore.AppendNode();
					nodeBundle = new BundleTreeNode();
					treeStore.SetValue(insertedPosition, 0, nodeBundle);
					treeStore.SetValue(insertedPosition, 1, nodeBundle.Duration);
					curTreeIter = treeStore.InsertNode(insertedPosition, 0);

					try
					{
						AppCMS.Db.Bundles.Insert(nodeBundle.BundleID, nodeBundle.Name);
						AppCMS.Bm.AddBundle(nodeBundle);
					}
					catch (DbException ex)
					{
						AppCMS.ReportError(ex, false);
					}
				}
			}

			return curTreeIter;
		}

		/// <summary>
		/// Renumbers every sibling of iter from 0 in the store's current order and sends them all
		/// in one UpdateOrder call. Example: three designs get 0, 1 and 2. Rows with no node in
		/// column 0, such as a just-inserted empty row, are skipped.
		/// </summary>
		private static void OrderRecalc(TreeModel model, TreeIter iter)
		{
			TreeIter bundle;
			model.IterParent(out bundle, iter);
			TreeIter designIter;
			model.IterChildren(out designIter, bundle);
			int order = 0;
		    var designList = new List<DesignData>();
			do
			{
				DesignTreeNode tNode = (DesignTreeNode)model.GetValue(designIter, 0);
				if (tNode != null)
				{
					tNode.DesignData.BundleOrder = order++;
					designList.Add(tNode.DesignData);
				}
			} while (model.IterNext(ref designIter));
			if (designList.Count > 0)
			{
				try
				{
					AppCMS.Db.Designs.UpdateOrder(designList);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
			}
		}

		/// <summary>
		/// The confirmation lists the linked players when the bundle has any. After removal, Remove
		/// leaves iterToDelete on the next row when there is one, and that row is selected;
		/// otherwise the value from IterParent is kept. AppCMS.Bm.RemoveBundle runs only when the
		/// Delete call did not throw.
		/// </summary>
		private void DeletePlaylist(TreeStore model, TreeIter iterToDelete, BundleTreeNode bundle)
		{
			var message = string.Format("Действительно удалить плейлист {0}?\n", bundle.Name);
			if (bundle.LinkedPlayersList.Count > 0)
			{
				message = string.Format("{0}Плейлист используется в программе плееров:\n{1}", message, bundle.GetLinkedPlayersNames(10));
			}
			var sure = new Gtk.MessageDialog(null, DialogFlags.Modal, MessageType.Question, ButtonsType.YesNo, message);
			var response = (ResponseType)sure.Run();
			sure.Destroy();
			if (response == ResponseType.Yes)
			{
				TreeIter selection;
				model.IterParent(out selection, iterToDelete);
				if (model.Remove(ref iterToDelete))
				{
					selection = iterToDelete;
				}
				bundle.DeleteDesigns();
				try
				{
					AppCMS.Db.Bundles.Delete(bundle.BundleID);
					AppCMS.Bm.RemoveBundle(bundle.BundleID);
				}
				catch (DbException ex)
				{
					AppCMS.ReportError(ex, false);
				}
				if (!selection.Equals(TreeIter.Zero))
				{
					PlaylistTree.Selection.SelectIter(selection);
					PlaylistTree.ActivateRow(model.GetPath(selection), PlaylistTree.Columns[0]);
				}
			}
		}

		/// <summary>
		/// The next sibling is selected afterwards, or the parent bundle when the last design was
		/// removed. The design leaves the bundle object before the AppCMS.Db call, and stays out of
		/// it even when that call throws.
		/// </summary>
		private void DeleteDesign(TreeStore model, TreeIter iterToDelete, DesignTreeNode design)
		{
			TreeIter selection;
			model.IterParent(out selection, iterToDelete);
			if (model.Remove(ref iterToDelete))
			{
				selection = iterToDelete;
			}
			AppCMS.Bm.GetBundleByID(design.DesignData.BundleID).DeleteDesign(design);
			try
			{
				AppCMS.Db.Designs.DeleteDesign(design.DesignData);
			}
			catch (DbException ex)
			{
				AppCMS.ReportError(ex, false);
			}

			if (!selection.Equals(TreeIter.Zero))
			{
				PlaylistTree.Selection.SelectIter(selection);
				PlaylistTree.ActivateRow(model.GetPath(selection), PlaylistTree.Columns[0]);
			}
		}

		/// <summary>
		/// The settings window is made for the selected bundle. On commit, only the node's Name is
		/// updated, and the tree shows it through RenderPlaylistText the next time the row is
		/// drawn.
		/// </summary>
		[ClaimsPrincipalPermission(SecurityAction.Demand, Resource = "PlaylistsResource", Operation = "Settings")]
		private void ShowBundleSettings()
		{
			new ClaimsPrincipalPermission("PlaylistsResource", "Settings").Demand();
			var bundle = GetSelectedBundle();
			if (bundle != null)
			{
				var settings = new SettingsRoot(bundle.BundleID, AppCMS.Db, AppCMS.Mediabase, AppCMS.EnableMediabase);
				settings.View.RaiseAllCommited += (s, args) =>
				{
					bundle.Name = settings.View.PlaylistName;
				};
			}
		}

		void OnPreferencesActionActivated(object sender, EventArgs e)
		{
			ShowBundleSettings();
		}

		void OnPlaylistTreeRowActivated(object o, RowActivatedArgs args)
		{
		}

		void OnDownloadActionActivated(object sender, EventArgs e)
		{
			DownloadTracks();
		}

		/// <summary>
		/// Filename is read before Destroy because the dialog cannot be queried after it is
		/// destroyed. A cancel does nothing. Start runs on a pool thread, and it reports a failure
		/// by returning an Exception rather than throwing it.
		/// </summary>
		private void DownloadTracks()
		{
			var chooseFolder = new FileChooserDialog(
				"Выберите директорию загрузки",
				AppCMS.MainWin,
				FileChooserAction.SelectFolder);
			chooseFolder.AddButton("Отмена", ResponseType.Cancel);
			chooseFolder.AddButton("Открыть", ResponseType.Ok);
			chooseFolder.SelectMultiple = false;
			ResponseType result = (ResponseType)chooseFolder.Run();
			// The chosen folder: the one selected in the list or typed, else the one being browsed.
			var newPath = chooseFolder.Filename;
			chooseFolder.Destroy();

			if (result == ResponseType.Ok)
			{
				var selectedBundle = GetSelectedBundle();
                if (selectedBundle == null)
                {
                    return;
                }

                _logger.Info("Подготовка к скачиванию плейлиста {0} в директорию: {1}", selectedBundle.Name, newPath);

                var designsToDl = selectedBundle.Designs.Select(design => design.DesignData).ToList();
				var bundleDownloader = new BundleDownloader.BundleDownloader(designsToDl, new Uri(AppCMS.BaseMediaUri, UriKind.Absolute), newPath);
				var waitWin = new WaitWindow(true) { Message = "Cкачивание плейлиста" };
				// MessageChanged can be raised on the pool thread that runs Start, so the label is
				// updated through Application.Invoke on the GTK thread.
				bundleDownloader.MessageChanged += (o, args) =>
				{
					Application.Invoke((s, a) =>
						{
							waitWin.Message = args.Message;
						});
				};
				waitWin.CancelClicked += (o, args) =>
				{
					bundleDownloader.Stop();
				};
				waitWin.ShowAll();
				AppCMS.MainWin.Sensitive = false;
				Func<Exception> doDl = bundleDownloader.Start;
				IAsyncResult dlRes = doDl.BeginInvoke(null, null);
				while (!dlRes.IsCompleted)
				{
					while (Application.EventsPending())
					{
						Application.RunIteration();
					}
				}
				var dlException = doDl.EndInvoke(dlRes);
				waitWin.Destroy();
				AppCMS.MainWin.Sensitive = true;
				if (dlException != null)
				{
					AppCMS.ReportCommonError(dlException, "Во время скачивания плейлиста произошла ошибка:\r\n", true, true);
				}
			}
		}

		/// <summary>
		/// Eight items; each acts on the current selection through the same methods as the toolbar.
		/// A single menu instance is reused for every popup.
		/// </summary>
		private void CreateRmbMenu()
		{
			//context menu creation
			_menu = new Menu();
			var addPl = new MenuItem("Добавить плейлист");
			var delPl = new MenuItem("Удалить плейлист");
			var addTrFl = new MenuItem("Добавить (треки из файлов)");
			var addMbTr = new MenuItem("Редактировать (треки из медиабазы)");
			var settPl = new MenuItem("Настройки плейлиста");
			var dlPl = new MenuItem("Скачать треки");
			var viewHistory = new MenuItem("История плейлиста");
			var regeneratePlaylist = new MenuItem("Перегенерировать программу");

			addPl.Activated += (sender, args) => AddPlaylist();
			delPl.Activated += (sender, args) => DeletePlaylistItem();
			addTrFl.Activated += (sender, args) => AddTracksFromFiles();
			addMbTr.Activated += (sender, args) => CreateMbCommander();
			settPl.Activated += (sender, args) => ShowBundleSettings();
			dlPl.Activated += (sender, args) => DownloadTracks();
			viewHistory.Activated += (sender, args) =>
				{
					var bundle = GetSelectedBundle();
					if (bundle != null)
					{
						var historyCore = new PlaylistHistory.PlaylistHistoryCore(bundle.BundleID, AppCMS.Db, AppCMS.Mediabase);
						var view = new PlaylistHistoryViewer.PlaylistHistoryViewer(historyCore, bundle.Name);
						view.ShowAll();
					}
				};
			regeneratePlaylist.Activated += (sender, args) => ShowRegeneratePlaylistDialog();
			_menu.Add(addPl);
			_menu.Add(delPl);
			_menu.Add(addTrFl);
			_menu.Add(addMbTr);
			_menu.Add(settPl);
			_menu.Add(dlPl);
			_menu.Add(viewHistory);
			_menu.Add(regeneratePlaylist);
		}

		/// <summary>
		/// The presenter is not kept in a field; it is reached only through the view's events. On
		/// commit, GeneratePlaylist is called once for each selected player id, with Guid.Empty as
		/// its first argument, and then the view is destroyed.
		/// </summary>
		private void ShowRegeneratePlaylistDialog()
		{
			var bundle = GetSelectedBundle();
			if (bundle != null)
			{
				var regenerectionView = new PlayersSelector.View();
				var regenerectionModel = new PlayersSelector.Model(bundle.LinkedPlayersList);
				new PlayersSelector.Presenter(regenerectionView, regenerectionModel);
				regenerectionView.RegenerationCommited += (o, eventArgs) =>
					{
						var selectedPlayers = regenerectionModel.SelectedPlayers.Select(x => x.Id);
						foreach (var selectedPlayer in selectedPlayers)
						{
							AppCMS.Db.Players.GeneratePlaylist(Guid.Empty, selectedPlayer);
						}
						regenerectionView.Destroy();
					};
				regenerectionView.ViewClosed += (sender, args) => regenerectionView.Destroy();
			}
		}
	}
}
