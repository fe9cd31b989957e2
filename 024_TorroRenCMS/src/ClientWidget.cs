/*
 * Shows and edits the client linked to a tree node's group. The widget has a combo of all clients
 * sorted by display name, a search entry with completion, and a table of the group's user accounts
 * with copy and show/hide-password buttons. For a node with a non-empty PointId, the constructor
 * subscribes Update to the manager's clients-updated event, sets up the user columns and fills the
 * combo. Picking a combo row stores its id in _clientid and reloads the users. Saving either
 * renames that client across the node and its descendant groups, or inserts a new client from the
 * typed text.
 */
using System;
using System.Linq;
using Gtk;
using NLog;

namespace TorroRen.CMS
{
    [System.ComponentModel.ToolboxItem(true)]
    public partial class ClientWidget : Gtk.Bin
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Node whose PointId names the group; Guid.Empty means there is no group, and then nothing
        /// is loaded and the actions stay disabled.
        /// </summary>
        private readonly PointTreeNode _node;
        /// <summary>
        /// Id of the client last picked in the combo, or Guid.Empty; read by the save branch choice
        /// and by the user query.
        /// </summary>
        private Guid _clientid = Guid.Empty;

        /// <summary>
        /// Icon renderer kept in a field so every refill of the combo repacks the same instance and
        /// its cell data function can target it.
        /// </summary>
        private readonly CellRendererPixbuf _iconcell = new CellRendererPixbuf();
        /// <summary>
        /// Toggled by the show/hide button and read by RenderUserPassword on every redraw.
        /// </summary>
        private bool showPassword;

        public ClientWidget(PointTreeNode node)
        {
            Build();
            _node = node;
            // A node without a group returns here, skipping the event subscription and column
            // setup, so the users table stays empty.
            if (_node.PointId == Guid.Empty)
            {
                HideAttributesAction();
                return;
            }
            AppCMS.Cm.UpdateClientsEvent += Update;
            RenderUsersTreeView();
            // Build has already connected the combo's Changed handler, so the preselection done by
            // this first fill loads the users at once.
            Update();
        }

        private void Update()
        {
            // Заполняем ComboBox.
            _logger.Debug("Update");
            FillClientComboBox();
            _logger.Debug("CreateEntryCompletion");
            CreateEntryCompletion();
            // Runs last, so save and refresh end up disabled even though selecting a row during
            // the fill enabled them.
            HideAttributesAction();
            _logger.Debug("Update done");
        }

        private void RenderClientCombobox()
        {
            ClientComboBoxEntry.PackStart(_iconcell, false);
            ClientComboBoxEntry.AddAttribute(_iconcell, "pixbuf", 2);
            CellRendererText cell = new CellRendererText();
            ClientComboBoxEntry.PackStart(cell, false);
            ClientComboBoxEntry.AddAttribute(cell, "text", 0);
        }
        private void FillClientComboBox()
        {
            // Clear removes all renderers, so repacking on each fill keeps one icon and one text
            // cell instead of stacking new ones.
            ClientComboBoxEntry.Clear();
            RenderClientCombobox();

            // Column 0 is the display name and column 1 the client id; rows follow name order,
            // which OnClientFindEntryChanged relies on.
            ListStore store = new ListStore(typeof(string), typeof(Guid));
            var clients = AppCMS.Cm.Clients.OrderBy(x => x.DisplayName).ToList();
            clients.ForEach(cl => store.AppendValues(cl.DisplayName, cl.ClientID));

            ClientComboBoxEntry.Model = store;

            // The icon is chosen per row by looking the client up by id: PlayersCount above zero
            // gives "cms-user-active", otherwise "cms-user-notactive".
            ClientComboBoxEntry.SetCellDataFunc(_iconcell, (CellLayout cellLayout, CellRenderer cell, TreeModel treeModel, TreeIter iter) =>
                {
                    var id = (Guid)treeModel.GetValue(iter, 1);
                    var cl = AppCMS.Cm.GetClientByID(id);
                    var cellPixbuf = cell as CellRendererPixbuf;
                    if (cellPixbuf != null) cellPixbuf.StockId = cl.PlayersCount > 0 ? "cms-user-active" : "cms-user-notactive";
                }
            );

            // Preselects the client linked to this group; with none, _clientid is reset and the
            // combo keeps no active row.
            var client = AppCMS.Cm.GetClientByGroupID(_node.PointId);
            if (client == null)
            {
                _clientid = Guid.Empty;
                return;
            }
            // Matches by display name, so of two clients with the same name the first in sorted
            // order is chosen; no match gives -1, which leaves no active row.
            var index = clients.FindIndex(c => c.DisplayName == client.DisplayName);
            ClientComboBoxEntry.Active = index; 
        }

        protected void OnClientComboBoxEntryChanged(object sender, EventArgs e)
        {
            TreeIter iter;
            // Typed text that matches no row leaves no active iter; returning here keeps the
            // previous _clientid.
            if (!ClientComboBoxEntry.GetActiveIter(out iter)) return;

            _clientid = (Guid)ClientComboBoxEntry.Model.GetValue(iter, 1);
            ShowAttributesAction();
        }

        private void CreateEntryCompletion()
        {
            // The completion shares the combo's model and suggests from column 0; it is rebuilt
            // after each fill because the model object is replaced.
            ClienFindEntry.Completion = new EntryCompletion
            {
                Model = ClientComboBoxEntry.Model,
                TextColumn = 0
            };
        }

        protected void OnClientFindEntryChanged(object sender, EventArgs e)
        {
            // The index comes from the Clients list sorted by name, the same order as the combo
            // rows.
            var index = AppCMS.Cm.Clients.OrderBy(x => x.DisplayName).ToList().FindIndex(c => c.DisplayName == ClienFindEntry.Text);
            // No match gives -1 and clears the selection. Example: with clients "Alpha" and
            // "Beta", typing "Beta" gives index 1 and selects the second row.
            ClientComboBoxEntry.Active = index;
        }

        protected void OnClearButtonClicked(object sender, EventArgs e)
        {
            // Setting the text fires OnClientFindEntryChanged with an empty string, which clears
            // the combo selection unless a client has an empty display name.
            ClienFindEntry.Text = string.Empty;
        }

        /// <summary>
        /// Enables save and refresh and reloads the users for this group and _clientid, trying to
        /// keep the previously selected row path.
        /// </summary>
        private void ShowAttributesAction()
        {
            if (_node.PointId == Guid.Empty) return;
            ClientSaveAction.Sensitive = true;
            ClientRefreshAction.Sensitive = true;

            //Сохраняем курсор
            TreePath cursor = GetCursor();

            // Columns are name, login and password; the renderers and GetSelectedUser read them by
            // these indexes.
            var userModel = new ListStore(typeof(string), typeof(string), typeof(string));
            var users = AppCMS.Cm.GetUserAccountsByHomeFolderId(_node.PointId, _clientid).ToArray();
            foreach (var userAccount in users)
            {
                userModel.AppendValues(userAccount.Name, userAccount.Login, userAccount.Password);
            }
            UsersTreeView.Model = userModel;
            UsersTreeView.Selection.SelectPath(cursor);
        }

        /// <summary>
        /// Returns the path of the selected row, or the first-row path when nothing is selected.
        /// </summary>
        private TreePath GetCursor()
        {
            TreeIter iter;
            TreePath cursor = TreePath.NewFirst();
            if (UsersTreeView.Selection.GetSelected(out iter))
            {
                cursor = UsersTreeView.Model.GetPath(iter);
            }
            return cursor;
        }

        /// <summary>
        /// Builds an account from the selected row's three columns; returns null when nothing is
        /// selected or any field is empty, so the copy buttons then do nothing.
        /// </summary>
        private DbLayer.DTO.UserAccount GetSelectedUser()
        {
            TreeIter iter;
            var noEmpty = UsersTreeView.Selection.GetSelected(out iter);
            TreeModel model = UsersTreeView.Model;
            if (noEmpty)
            {
                var user = (string)model.GetValue(iter, 0);
                var login = (string)model.GetValue(iter, 1);
                var password = (string)model.GetValue(iter, 2);
                if (!String.IsNullOrEmpty(user) &&
                    !String.IsNullOrEmpty(login) &&
                    !String.IsNullOrEmpty(password))
                {
                    return new DbLayer.DTO.UserAccount
                    {
                        Name = user,
                        Login = login,
                        Password = password
                    };
                }
            }
            return null;
        }

        private void HideAttributesAction()
        {
            ClientSaveAction.Sensitive = false;
            ClientRefreshAction.Sensitive = false;
        }

        protected void OnClientAttribbutesChanged(object sender, EventArgs e)
        {
            ShowAttributesAction();
        }

        protected void OnEmailEntryChanged(object sender, EventArgs e)
        {
            ShowAttributesAction();
        }

        /// <summary>
        /// Each column uses a data function instead of an attribute, so the password column can be
        /// masked without changing the model.
        /// </summary>
        private void RenderUsersTreeView()
        {
            CellRendererText cellUserName = new CellRendererText();
            TreeViewColumn userNameColumn = new TreeViewColumn("Пользователь", cellUserName);
            userNameColumn.PackStart(cellUserName, false);
            userNameColumn.SetCellDataFunc(cellUserName, RenderUserDisplayName);
            UsersTreeView.AppendColumn(userNameColumn);

            CellRendererText loginName = new CellRendererText();
            TreeViewColumn loginColumn = new TreeViewColumn("Логин", loginName);
            loginColumn.PackStart(loginName, false);
            loginColumn.SetCellDataFunc(loginName, RenderUserLogin);
            UsersTreeView.AppendColumn(loginColumn);

            CellRendererText passwordName = new CellRendererText();
            TreeViewColumn passwordColumn = new TreeViewColumn("Пароль", passwordName);
            passwordColumn.PackStart(passwordName, false);
            passwordColumn.SetCellDataFunc(passwordName, RenderUserPassword);
            UsersTreeView.AppendColumn(passwordColumn);
        }

        /// <summary>
        /// The model keeps the real password and only the displayed text is masked as "***", so
        /// copying still yields the stored value.
        /// </summary>
        private void RenderUserPassword(TreeViewColumn column, CellRenderer cell,
                                        TreeModel model, TreeIter iter)
        {
            var password = (string)model.GetValue(iter, 2);
            CellRendererText cellText = cell as CellRendererText;
            if (cellText != null)
                cellText.Text = showPassword ? password : "***";
        }

        private void RenderUserLogin(TreeViewColumn column, CellRenderer cell,
                                     TreeModel model, TreeIter iter)
        {
            var user = (string)model.GetValue(iter, 1);
            CellRendererText cellText = cell as CellRendererText;
            if (cellText != null)
                cellText.Text = user;
        }

        private void RenderUserDisplayName(TreeViewColumn column, CellRenderer cell,
                               TreeModel model, TreeIter iter)
        {
            var user = (string)model.GetValue(iter, 0);

            CellRendererText cellText = cell as CellRendererText;
            if (cellText != null)
                cellText.Text = user;
        }

        /// <summary>
        /// Chooses between updating the current client and creating a new one, then refreshes the
        /// combo through Update.
        /// </summary>
        protected virtual void OnSaveActionActivated(object sender, EventArgs e)
        {
            if (_node.PointId == Guid.Empty)
            {
                HideAttributesAction();
                return;
            }
            TreeIter iter;
            // Typing a new name clears the active row, but _clientid still holds the earlier pick,
            // so the update branch then renames that client to the typed text.
            if (ClientComboBoxEntry.GetActiveIter(out iter) || _clientid != Guid.Empty)
            {
                var name = ClientComboBoxEntry.Entry.Text;
                // An empty name saves nothing and also skips the final Update.
                if (string.IsNullOrEmpty(name)) return;
                // PointIds of every descendant with a non-empty id, plus the node itself. Example:
                // a node with two child groups, one of them with an empty id, gives a list of two
                // ids.
                var points =
                    _node.GetAllDescendants().Where(node => node.PointId != Guid.Empty).Select(
                        node => node.PointId)
                        .Concat(new[] {_node.PointId})
                        .ToList();

                var client = AppCMS.Cm.GetClientByID(_clientid);
                // Disabled and ReelAutoconfirm are read from the stored client and passed back
                // unchanged, so only the name changes.
                AppCMS.Cm.UpdateClient(_clientid, name, client.Disabled, client.ReelAutoconfirm);
                AppCMS.Cm.SaveChangesForUserGroup(points, _clientid, name);

                string message = string.Format("Обновлены данные клиента для группы {0} [{1}], Name: {2}",
                                                _node.Name, _node.PointId, name);
                _logger.Info(message);
                message = string.Format("Group {0} [{1}] client data updated, Name: {2}",
                                                _node.Name, _node.PointId, name);
                _logger.Debug(message);

            }
            else
                if (CreateNewUser()) HideAttributesAction();

            Update();
        }

        /// <summary>
        /// Inserts a client with a fresh Guid and the typed name, passing false as the third
        /// argument; returns false on an empty name. _clientid is not set to the new id.
        /// </summary>
        private bool CreateNewUser()
        {
            Guid clit = Guid.NewGuid();
            var name = ClientComboBoxEntry.Entry.Text;
            if (string.IsNullOrEmpty(name))
                return false;

            AppCMS.Cm.InsertClient(clit, name, false);
            string message = string.Format("Добавлен клиент для группы {0} [{1}], Name: {2}",
                                                _node.Name, _node.PointId, name);
            _logger.Info(message);
            message = string.Format("For group {0} [{1}] added client, Name: {2}",
                                                _node.Name, _node.PointId, name);
            _logger.Debug(message);
            return true;
        }

        /// <summary>
        /// Deletes the client in the active combo row; the name for the log comes from the entry
        /// text. Without an active row nothing happens.
        /// </summary>
        protected virtual void OnClientRemoveActionActivated(object sender, EventArgs e)
        {
            TreeIter iter;
            var name = ClientComboBoxEntry.Entry.Text;
            if (ClientComboBoxEntry.GetActiveIter(out iter))
            {
                var clientId = (Guid)ClientComboBoxEntry.Model.GetValue(iter, 1);
                AppCMS.Cm.DeleteClient(clientId);

                string message = string.Format("Удалён клиент для группы {0} [{1}], Name: {2}",
                                                _node.Name, _node.PointId, name);
                _logger.Info(message);
                message = string.Format("For group {0} [{1}] removed client, Name: {2}",
                                                _node.Name, _node.PointId, name);
                _logger.Debug(message);
            }
        }

        /// <summary>
        /// Reloads the combo from the manager, discarding typed edits, then disables save and
        /// refresh.
        /// </summary>
        protected virtual void OnClientRefreshActionActivated(object sender, EventArgs e)
        {
            FillClientComboBox();
            HideAttributesAction();
        }

        /// <summary>
        /// Puts the selected login on the CLIPBOARD selection; any exception is logged rather than
        /// passed to the GTK main loop.
        /// </summary>
        protected void OnBtnCopyLoginClicked(object sender, EventArgs e)
        {
            try
            {
                var selectedUser = GetSelectedUser();
                if (selectedUser != null)
                {
                    Gtk.Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false)).Text = selectedUser.Login;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected void OnBtnCopyPasswordClicked(object sender, EventArgs e)
        {
            try
            {
                var selectedUser = GetSelectedUser();
                if (selectedUser != null)
                {
                    Gtk.Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false)).Text = selectedUser.Password;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        protected void OnBthShowHidePasswordClicked(object sender, EventArgs e)
        {
            // QueueResize makes the tree view lay out and redraw, so RenderUserPassword runs again
            // with the new flag.
            showPassword = !showPassword;
            UsersTreeView.QueueResize();
        }
    }
}
