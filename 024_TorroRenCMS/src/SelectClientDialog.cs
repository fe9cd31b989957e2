/*
 * Shows all clients in a filterable list and, on OK, raises ClientChanged with the chosen client's
 * id and closes. The ListStore holds each client's name and id, and a TreeModelFilter over it
 * applies the text in ClientFilterEntry. Both renderers look the client up by id on every draw for
 * its icon, name and colour.
 */
using System;
using System.Linq;
using Gtk;
using EventHandlerExtensions;


namespace TorroRen.CMS
{
	public partial class SelectClientDialog : Dialog
	{
		private TreeStore _pointsTree;

		private HBox hbox1;
		private Image image1;
		private Entry ClientFilterEntry;
		private Button ClientFilterButton;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView SelectClientTreeView;
		private Button buttonOk;

		public SelectClientDialog()
		{
			Build();
			RenderClientsTreeView();
			Update();
		}

		private void RenderClientsTreeView()
		{
			var colIcon = new TreeViewColumn();

			var rIcon = new CellRendererPixbuf();
			colIcon.PackStart(rIcon, false);
			colIcon.SetCellDataFunc(rIcon, RenderIcon);
			SelectClientTreeView.AppendColumn(colIcon);

			var rTextClientName = new CellRendererText();
			var colClientName = new TreeViewColumn("Клиент", rTextClientName);
			colClientName.PackStart(rTextClientName, false);
			colClientName.SetCellDataFunc(rTextClientName, RenderClientName);
			SelectClientTreeView.AppendColumn(colClientName);
		}

		private void FillClientsTreeView()
		{
			// Taken before the model is replaced, so the same row position is selected again; the
			// first row is the default.
			var cursor = GetCursor();

			var clientStorage = new ListStore(typeof(string), typeof(Guid));

			// Ordered by DisplayName with the default string comparison, without lowercasing
			// first.
			AppCMS.Cm.Clients.OrderBy(x => x.DisplayName).ToList()
				.ForEach(cl => clientStorage.AppendValues(cl.DisplayName, cl.ClientID));

			_mainViewFilter = new TreeModelFilter(clientStorage, null) { VisibleFunc = FilterTree };
			SelectClientTreeView.Model = _mainViewFilter;
			SelectClientTreeView.Selection.SelectPath(cursor);
		}

		private TreeModelFilter _mainViewFilter;

		private bool FilterTree(TreeModel model, TreeIter iter)
		{
			string clientDisplayName;

			// A row with no model or an empty iterator is always shown.
			if(model != null && !iter.Equals (TreeIter.Zero))
				clientDisplayName = (string)model.GetValue(iter, 0);
			else 
				return true;

			if(string.IsNullOrEmpty(ClientFilterEntry.Text)) return true;
			// Case-insensitive by uppercasing both strings, then an ordinal substring search: "ab"
			// matches "Cabin".
			if(clientDisplayName.ToUpper().IndexOf(ClientFilterEntry.Text.ToUpper(), StringComparison.Ordinal) > -1) return true;
			
			return false; 
		}

		private void RenderIcon(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			// Active icon when the client has at least one player, otherwise the inactive one.
			var clientId = (Guid)model.GetValue(iter, 1);
			var client = AppCMS.Cm.GetClientByID(clientId);

			var icon = cell as CellRendererPixbuf;

			if(icon != null)
			{
				var clientPlayersCount = client.PlayersCount;
				icon.StockId = clientPlayersCount > 0 ?	"cms-user-active" :	"cms-user-notactive";
			}
		}

		const string ColorClientEnabled = "black";
		const string ColorClientDisabled = "gray";
		private void RenderClientName(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var clientId = (Guid)model.GetValue(iter, 1);
			var client = AppCMS.Cm.GetClientByID(clientId);
			var cellClientName = cell as CellRendererText;

			if(cellClientName != null)
			{
				// Name and colour come from the client object found by id rather than from column
				// 0; disabled clients are drawn gray.
				cellClientName.Text = client.DisplayName;
				cellClientName.Foreground = client.Disabled ? ColorClientDisabled : ColorClientEnabled;
			}
		}

		private TreePath GetCursor()
		{
			var path = TreePath.NewFirst(); 
			TreeIter iter;

			if (SelectClientTreeView.Selection.GetSelected(out iter))
				path = SelectClientTreeView.Model.GetPath(iter);

			return path;
		}

		/// <summary>
		/// Null when nothing is selected or the id column holds Guid.Empty, so OK then does
		/// nothing.
		/// </summary>
		private Guid? GetSelectedClientId()
		{
			Guid? clientId = null;
			TreeModel model;
			TreeIter iter;

			if(!SelectClientTreeView.Selection.GetSelected(out model, out iter))
				return clientId;

			var selClientId = model.GetValue(iter, 1);
			var ctId = selClientId == null ? Guid.Empty : (Guid)selClientId;
			var nodeId = model.GetValue(iter, 0);

			if (ctId == Guid.Empty)
			{
				return null;
			}

			clientId = ctId;
			return clientId;
		}

		private void Update()
		{
			FillClientsTreeView();
		}

		protected void OnClientFilterEntryChanged(object sender, EventArgs e)
		{
			_mainViewFilter.Refilter();
		}

		protected void OnClientFilterButtonClicked(object sender, EventArgs e)
		{
			// With empty text FilterTree accepts every row the next time the filter runs.
			ClientFilterEntry.Text = string.Empty;
		}

		private Guid _newClientId;

		public event EventHandler<EventArgs<Guid>> ClientChanged;

		protected void OnButtonOkClicked (object sender, EventArgs e)
		{
			var clientId = GetSelectedClientId();

			// With no valid selection the dialog stays open.
			if (clientId == null)
				return;

			var handler = ClientChanged;
			if (handler != null) {
				// The event carries the client id and is raised with the button as its sender,
				// then the dialog is destroyed.
				var change = handler.CreateArgs (clientId.Value);
				handler (sender, change);
			}

			Destroy ();
		}
	}
}
