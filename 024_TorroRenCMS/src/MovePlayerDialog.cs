/*
 * Lets the user choose a destination group for a player or a group and stores the chosen point id
 * in MovePlayerDialogModel. FillTree builds a TreeStore of PointTreeNode objects under a root
 * "Группы" node, recursing through the points database, then sorts it by name. It wraps the store
 * in a TreeModelFilter whose visible function hides the node being moved and its subtree and
 * applies the text filter. Cursor changes write the selected id into the model and switch the OK
 * button.
 */
using System;
using Gtk;
using System.Linq;
using DbLayer.DTO;

namespace TorroRen.CMS
{
	public partial class MovePlayerDialog : Dialog
	{
		private TreeStore _pointsTree;
		private TreeModelFilter _mainViewFilter;
		private readonly MovePlayerDialogModel _model;
		/// <summary>
		/// The group that must not be offered as a target, computed once from the node being moved.
		/// </summary>
		private readonly Guid _sourcePointId;

		private HPaned MainZone;
		private VBox vbox2;
		private HBox hbox1;
		private Image image1;
		private Entry PlayerFilterEntry;
		private Button PlayerFilterButton;
		private HBox hbox2;
		private Button ExpandAllButton;
		private Button CollapseAllButton;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView PointsTreeView;
		private Button buttonCancel;
		private Button buttonOk;

		public MovePlayerDialog(MovePlayerDialogModel model)
			: base()
		{
			this.Build();

			_model = model;
			_sourcePointId = GetSourcePointId(model.NodeToMove);

			FillTree();

			Title = string.Format("Перемещение: {0}", _model.NodeToMove.Name);
			// OK stays off until a cursor change picks an allowed destination.
			buttonOk.Sensitive = false;
		}

		private void FillTree()
		{
			// Removes old columns, so calling this again does not duplicate them.
			foreach(TreeViewColumn column in PointsTreeView.Columns)
				PointsTreeView.RemoveColumn(column);

			_pointsTree = new TreeStore(typeof(PointTreeNode));

			CreateColumns();

			// Root with an empty id; its children are the top-level layers returned for
			// Guid.Empty.
			var rootNode = new PointTreeNode(Guid.Empty, null, "Группы");
			rootNode.TreePos = _pointsTree.InsertWithValues(0, rootNode);

			FillStructure(_pointsTree, rootNode);

			// Sorting is set after filling, so siblings are inserted in database order and then
			// reordered by name.
			_pointsTree.SetSortFunc(0, PointTreeNodeSortFunc);
			_pointsTree.SetSortColumnId(0, SortType.Ascending);

			_mainViewFilter =
				new TreeModelFilter(_pointsTree, null) { VisibleFunc = FilterPointsTree };
			PointsTreeView.Model = _mainViewFilter;

			// Expands the root so the top-level groups are visible when the dialog opens.
			PointsTreeView.ExpandToPath(_pointsTree.GetPath(rootNode.TreePos));
		}

		private void CreateColumns()
		{
			var column = new TreeViewColumn() { Title = "point" };
			var iconPoint = new CellRendererPixbuf();
			column.PackStart(iconPoint, false);
			column.SetCellDataFunc(iconPoint, RenderPointIcon);
			var textPoint = new CellRendererText();
			column.PackStart(textPoint, false);
			column.SetCellDataFunc(textPoint, RenderPointText);
			PointsTreeView.AppendColumn(column);
		}

		private void FillStructure(TreeStore pointsTree, PointTreeNode parent)
		{
			int pos = 0;
			var subPoints = AppCMS.Db.PointsTree.GetLayers(parent != null ? parent.PointId : Guid.Empty)
				.Select(item => new PointTreeNode(item.point, parent, item.name)).ToList();

			foreach(var npoint in subPoints)
			{
				var point = npoint;
				// Each node stores its own iterator, so its children can be inserted under it
				// during the recursion.
				point.TreePos = (parent != null) ?
					pointsTree.InsertWithValues(parent.TreePos, pos++, point) :
						pointsTree.InsertWithValues(pos++, point);

				// Recursion stops at entries with an empty id, because they have no sublayers to
				// load.
				if(npoint.PointId != Guid.Empty)
					FillStructure(pointsTree, npoint);
			}
		}


		private bool FilterPointsTree(TreeModel model, TreeIter iter)
		{
			var node = model.GetValue(iter, 0) as PointTreeNode;
			if(node == null)
				return true;

			// When a group is being moved (no player id), non-root entries with an empty id are
			// hidden.
			if(_model.NodeToMove.PlayerId == Guid.Empty && node.Parent != null && node.PointId == Guid.Empty)
				return false;

			// Hides the source group and every group below it, walking up through parents; a group
			// cannot move into itself or into its own subtree.
			if(_model.NodeToMove.PointId != Guid.Empty && IsNodeOrAnyParent(node, _sourcePointId))
				return false;

			if (string.IsNullOrEmpty(PlayerFilterEntry.Text)) return true;

			// A node stays visible if it or any descendant matches, so the path down to a deep
			// match is kept.
			return PointOrAnySubPointNameMatches(node, PlayerFilterEntry.Text);
		}

		private static bool PointOrAnySubPointNameMatches(PointTreeNode point, string pattern)
		{
			// Case-insensitive substring test: "ma" matches "Main hall".
			var patt = pattern.ToLower();

			if (point.Name.ToLower().Contains(patt))
				return true;

			return point.GetChildren().Any(child => PointOrAnySubPointNameMatches(child, pattern));
		}

		private static int PointTreeNodeSortFunc(TreeModel model, TreeIter a, TreeIter b)
		{
			var val1 = (PointTreeNode)model.GetValue(a, 0);
			var val2 = (PointTreeNode)model.GetValue(b, 0);

			return String.Compare(val1.Name, val2.Name, StringComparison.CurrentCultureIgnoreCase);
		}

		private void RenderPointIcon(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var icon = cell as CellRendererPixbuf;
			if(icon != null && (PointTreeNode)model.GetValue(iter, 0) != null)
			{
				icon.StockId = "cms-group-ok";
			}
		}

		private void RenderPointText(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var pcell = cell as CellRendererText;
			if(pcell != null)
			{
				var pnode = (PointTreeNode)model.GetValue(iter, 0);
				if(pnode != null)
				{
					pcell.Text = pnode.Name;
					// Points with ExpireAlarm set get a yellow background.
					pcell.Background = pnode.ExpireAlarm ? "yellow" : "white";
				}
			}
		}

		private void OnPlayerFilterButtonClicked(object sender, EventArgs e)
		{
			PlayerFilterEntry.Text = string.Empty;
			PointsTreeView.ExpandAll();
			PointsTreeView.GrabFocus();
		}

		private void OnPlayerFilterEntryChanged(object sender, EventArgs e)
		{
			_mainViewFilter.Refilter();
			// Expands everything so matches deep in the tree are visible after refiltering.
			PointsTreeView.ExpandAll();
		}

		private void OnExpandAllButtonClicked(object sender, EventArgs e)
		{
			PointsTreeView.ExpandAll();
		}

		private void OnCollapseAllButtonClicked(object sender, EventArgs e)
		{
			PointsTreeView.CollapseAll();
		}

		protected void OnButtonClicked(object sender, EventArgs e)
		{
			Destroy();
		}

		protected void OnPointsTreeViewCursorChanged(object o, EventArgs args)
		{
			_model.DestinationPointId = GetSelectedPointId();
			// Moving a group allows any target, root included; moving a player needs a real group,
			// so the root, with its empty id, keeps OK disabled.
			buttonOk.Sensitive = _model.NodeToMove.PlayerId == Guid.Empty || _model.DestinationPointId != Guid.Empty;
		}

		private Guid GetSelectedPointId()
		{
			TreeIter selected;
			if(PointsTreeView.Selection.GetSelected(out selected))
			{
				// The selection holds filter iterators, which must be converted before reading the
				// underlying store.
				selected = _mainViewFilter.ConvertIterToChildIter(selected);
				var pnode = _pointsTree.GetValue(selected, 0) as PointTreeNode;

				if(pnode != null)
					return pnode.PointId;
			}

			return Guid.Empty;
		}

		private static Guid GetSourcePointId(PointTreeNode node)
		{
			// For a group its own id; for a player its parent group, or Guid.Empty if it has no
			// parent.
			if(node.PlayerId == Guid.Empty)
				return node.PointId;

			return node.Parent == null ? Guid.Empty : node.Parent.PointId;
		}

		private static bool IsNodeOrAnyParent(PointTreeNode node, Guid id)
		{
			if(node.PointId == id)
				return true;

			return node.Parent != null && IsNodeOrAnyParent(node.Parent, id);
		}
	}

	public sealed class MovePlayerDialogModel
	{
		public PointTreeNode NodeToMove { get; set; }
		public Guid DestinationPointId { get; set; }
	}
}
