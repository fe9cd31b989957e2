/*
 * A GTK widget that lists the bundles held by AppCMS.Bm as a drag source, one column sorted by
 * name. Build creates the refresh button and the tree view. The constructor then calls FillList,
 * which rebuilds the column, fills a new ListStore and sets it as the model. The refresh button
 * reruns FillList, and Selected reads the node behind the current selection.
 */
using System;
using Gtk;
using Mono.Unix;
using System.Data.Common;
using NLog;
using TorroRen.Common;
using Playlist.Data;
using TorroRen.CMS.Authorization;

namespace TorroRen.CMS
{
	[System.ComponentModel.ToolboxItem(true)]
	public class PlaylistDirectory : Bin
	{
		private VBox vbox1;
		private Button btnRefresh;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView AvailPlaylistsList;

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();
		private object _lock = new object();
		/// <summary>
		/// The one drag target the list offers, so a drop site must accept "PlaylistTree" to
		/// receive a dragged row.
		/// </summary>
		private TargetEntry[] _targetSrcTable = new TargetEntry[] { new TargetEntry ("PlaylistTree", TargetFlags.Widget, 0) };

		public PlaylistDirectory()
		{
			Build();
			FillList(false);
		}
		public TorroRen.CMS.BaseTreeNode Selected
		{
			get {
				TorroRen.CMS.BaseTreeNode baseTreeNode = null;
				TreeIter iter;
				if(AvailPlaylistsList.Selection.GetSelected(out iter))
				{
					// Null is returned when nothing is selected or when the row's value is not a
					// BaseTreeNode.
					baseTreeNode = AvailPlaylistsList.Model.GetValue(iter, 0) as TorroRen.CMS.BaseTreeNode;
				}
				return baseTreeNode;
			}
		}

		private int BaseTreeNodeCompareFunc(TreeModel model, TreeIter a, TreeIter b)
		{
			TorroRen.CMS.BaseTreeNode playlist  = (TorroRen.CMS.BaseTreeNode)model.GetValue(a, 0);
			TorroRen.CMS.BaseTreeNode playlist1 = (TorroRen.CMS.BaseTreeNode)model.GetValue(b, 0);
			// Expects both rows to hold a BaseTreeNode with a non-null Name. Names are compared
			// with string.CompareTo, which uses the current culture.
			return playlist.Name.CompareTo(playlist1.Name);
		}

		private void FillList(bool forceBundleUpdate=false)
		{
			_logger.Debug("FillList");
			try {
				lock (_lock) {
					_logger.Debug("creating interface");

					// A fresh store is made on every fill, so the old rows go away when the model
					// is replaced below.
					var model = new ListStore(typeof(BaseTreeNode), typeof(TimeSpan));

					// Remove all columns if exist
					while (AvailPlaylistsList.Columns.GetLength(0) > 0)
						AvailPlaylistsList.RemoveColumn(AvailPlaylistsList.Columns[0]);
					var column = new TreeViewColumn();
					column.Title = "Плейлист";
					var description = new CellRendererText();
					column.PackStart(description, true);
					// Row text comes from RenderPlaylistText, not from a column bound to the
					// model.
					column.SetCellDataFunc(description, RenderPlaylistText);
					AvailPlaylistsList.AppendColumn(column);

					_logger.Debug("filling model");
					// Rows are appended unsorted; setting the sort column afterwards orders them
					// once by name, and later appends keep that order.
					FillModel(model);

					model.SetSortFunc(0, BaseTreeNodeCompareFunc);
					model.SetSortColumnId(0, SortType.Ascending);

					AvailPlaylistsList.Model = model;
					// Drag is re-enabled on every fill, for the left button, as copy or move.
					AvailPlaylistsList.EnableModelDragSource(Gdk.ModifierType.Button1Mask, _targetSrcTable, Gdk.DragAction.Copy | Gdk.DragAction.Move);

					_logger.Debug("done");
				}
			} catch (DbException ex) {
				AppCMS.ReportError(ex, false);
			}
		}

		public void Refresh()
		{
			FillList(true);
		}

		void FillModel(ListStore playlistList)
		{
			// Each bundle goes into column 0 only, which is the column that the sort and the
			// renderer read.
			foreach (var bundle in AppCMS.Bm.Bundles)
				playlistList.AppendValues(bundle);
		}

		private void RenderPlaylistText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			object boxedItem = model.GetValue(iter, 0);
			var renderer = cell as CellRendererText;
			var item     = boxedItem as BaseTreeNode;
			if (item != null) { //it's a bundle
				// Hours come from the whole total and do not wrap at 24: a bundle named News
				// lasting 25 h 3 min 4 s shows "News (25:03:04)". checked makes an hour count
				// beyond int range throw OverflowException.
				renderer.Text = string.Format("{3} ({0:00}:{1:00}:{2:00})", checked((int)(item.Duration.TotalHours)), item.Duration.Minutes, item.Duration.Seconds, item.Name);
			}
		}

		protected void OnBtnRefreshClicked(object sender, EventArgs e)
		{
			Refresh();
		}

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer.Attach(this);
			Name = "TorroRen.CMS.PlaylistDirectory";

			vbox1 = new VBox();
			vbox1.Name = "vbox1";
			vbox1.Spacing = 6;

			btnRefresh = new Button();
			btnRefresh.CanFocus = true;
			btnRefresh.Name = "btnRefresh";
			btnRefresh.UseUnderline = true;
			btnRefresh.Label = Catalog.GetString("Обновить");
			var refreshImage = new Image();
			refreshImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-refresh", IconSize.Menu);
			btnRefresh.Image = refreshImage;
			vbox1.Add(btnRefresh);
			var refreshChild = (Box.BoxChild)vbox1[btnRefresh];
			refreshChild.Position = 0;
			refreshChild.Expand = false;
			refreshChild.Fill = false;

			GtkScrolledWindow = new ScrolledWindow();
			GtkScrolledWindow.Name = "GtkScrolledWindow";
			GtkScrolledWindow.ShadowType = ShadowType.In;

			AvailPlaylistsList = new TreeView();
			AvailPlaylistsList.CanFocus = true;
			AvailPlaylistsList.Name = "AvailPlaylistsList";
			GtkScrolledWindow.Add(AvailPlaylistsList);

			vbox1.Add(GtkScrolledWindow);
			((Box.BoxChild)vbox1[GtkScrolledWindow]).Position = 1;

			Add(vbox1);
			// Every child is shown, then the widget itself is hidden, so its container must call
			// Show to display the list.
			if (Child != null)
				Child.ShowAll();
			Hide();

			btnRefresh.Clicked += OnBtnRefreshClicked;
		}
	}
}
