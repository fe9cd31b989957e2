/*
 * Manages clients and their user accounts in a GTK widget: a filterable client list sorted by
 * name, plus editors for the selected client's name and auto-confirm flag and a table of its
 * accounts. Update rebuilds the client store from AppCMS.Cm, reloads the selected client's
 * accounts, copies its attributes into the editors and disables Save and Refresh. It runs at
 * construction and whenever AppCMS.Cm raises UpdateClientsEvent. Editing an attribute enables Save
 * and Refresh, and Save writes the editor values back through AppCMS.Cm. Adding, editing and
 * deleting accounts first demand a claims permission, then change the account store row by row
 * instead of reloading it.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gtk;
using NLog;
using TorroRen.CMS.Authorization;
using TreeView = Gtk.TreeView;
using ButtonsType=Gtk.ButtonsType;

namespace TorroRen.CMS
{
    [global::System.ComponentModel.ToolboxItem(true)]
    public partial class ClientsWidget : Bin
    {
        /// <summary>
        /// Pango color names for the client name cell; RenderUsername uses gray for disabled
        /// clients and black otherwise.
        /// </summary>
        private const string ColorClientEnabled = "black";
        private const string ColorClientDisabled = "gray";

        /// <summary>
        /// Filtered view over the client ListStore. FillClientsTreeView replaces it on every
        /// rebuild, and the search handler calls Refilter on whichever instance is current.
        /// </summary>
        private TreeModelFilter _filter;

        private UIManager UIManager;
        private Gtk.Action cmsCreateNewPlayerAction;
        private Gtk.Action cmsRemoveAction;
        private Gtk.Action cmsSaveAction;
        private Gtk.Action cmsRefreshAction;
        private VBox vboxForm;
        private HBox hboxFindByClient;
        private Image FindByClientImage;
        private Entry FindByClientEntry;
        private Button ClearButton;
        private HPaned hpanedClients;
        private VBox vboxTreeView;
        private Toolbar ClientToolbar;
        private ScrolledWindow GtkScrolledWindow;
        private TreeView ClientsTreeView;
        private VBox vboxClientAttribute;
        private Toolbar AttributesToolBar;
        private HBox hbox1;
        private Label UserLabel;
        private Entry UserEntry;
        private CheckButton ReelAutoconfirmCheckBox;
        private Frame frame1;
        private Alignment GtkAlignment1;
        private VBox vbox2;
        private ScrolledWindow scrolledwindow1;
        private TreeView UserAccountsTreeView;
        private HButtonBox UserAccountsButtonBox;
        private Button UserAccountsAddButton;
        private Button UserAccountsUpdateButton;
        private Button UserAccountsDeleteButton;
        private Button JournalButton;
        private Label UserAccountsLabel;
        private Statusbar ClientStatusBar;

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Build is called before the render and fill steps, which work on the tree views, entries
        /// and actions. After the first Update, the widget refills itself on every
        /// UpdateClientsEvent from AppCMS.Cm.
        /// </summary>
        public ClientsWidget()
        {
            Build();
            
            RenderClientsTreeView();
            RenderUserAccountsTreeView();            
            Update();

            AppCMS.Cm.UpdateClientsEvent += Update;            
        }
        
        /// <summary>
        /// Adds four text columns bound to store columns 1 to 4 (name, login, system, role) of the
        /// account ListStore. Store column 0 holds the UserAccount object itself; it is never
        /// displayed and is only read back by GetSelectedUserAccount.
        /// </summary>
        private void RenderUserAccountsTreeView()
        {
            const int nameFieldNum = 1;
            const int loginFieldNum = 2;
            const int systemFieldNum = 3;
            const int roleFieldNum = 4;
            
            TreeViewColumn nameColumn = new TreeViewColumn {Title = "Имя"};
            CellRendererText nameCell = new CellRendererText();
            nameColumn.PackStart(nameCell, true);
            
            TreeViewColumn loginColumn = new TreeViewColumn {Title = "Логин"};
            CellRendererText loginCell = new CellRendererText();
            loginColumn.PackStart(loginCell, true);
            
            TreeViewColumn systemColumn = new TreeViewColumn {Title = "Система"};
            CellRendererText systemCell = new CellRendererText();
            systemColumn.PackStart(systemCell, true);

            TreeViewColumn roleColumn = new TreeViewColumn {Title = "Роль"};
            CellRendererText roleCell = new CellRendererText();
            roleColumn.PackStart(roleCell, true);
            
            UserAccountsTreeView.AppendColumn(nameColumn);
            UserAccountsTreeView.AppendColumn(loginColumn);
            UserAccountsTreeView.AppendColumn(systemColumn);
            UserAccountsTreeView.AppendColumn(roleColumn);

            // Bindings use store indexes, so these numbers must match the column order built by
            // FillUserAccountsTreeView and the values written by OnRegistered and OnEdited.
            nameColumn.AddAttribute(nameCell, "text", nameFieldNum);
            loginColumn.AddAttribute(loginCell, "text", loginFieldNum);
            systemColumn.AddAttribute(systemCell, "text", systemFieldNum);
            roleColumn.AddAttribute(roleCell, "text", roleFieldNum);
        }

        /// <summary>
        /// Builds a fresh ListStore of the selected client's accounts from the database. With no
        /// client selected, the view keeps its previous model and rows.
        /// </summary>
        private void FillUserAccountsTreeView()
        {
            var selected = GetSelectedClient();
            if (selected != null)
            {

                ListStore list = new ListStore(
                    typeof(DbLayer.DTO.UserAccount),
                    typeof(string),
                    typeof(string),
                    typeof(string),
                    typeof(string)
                );

                foreach (var userAccount in AppCMS.Db.UserAccounts.GetUserAccounts(selected.ClientID))
                {
                    var _name = userAccount.Name;
                    var _login = userAccount.Login;
                    // System and role come from the first claim of the standard system and role
                    // claim types; an account without such a claim shows an empty string.
                    // OnRegistered and OnEdited repeat the same extraction.
                    var _system = (from uac in userAccount.UserClaims
                        where uac.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system"
                        select uac).FirstOrDefault();
                    var _role = (from uac in userAccount.UserClaims
                        where uac.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"
                        select uac).FirstOrDefault();
                    var system = _system != null ? _system.Value : string.Empty;
                    var role = _role != null ? _role.Value : string.Empty;
                    
                    list.AppendValues(userAccount, _name, _login, system, role);
                }

                UserAccountsTreeView.Model = list;
            }
        }

        /// <summary>
        /// Both client columns use data functions rather than attribute bindings, so every draw
        /// looks the client up by the ID in store column 1.
        /// </summary>
        private void RenderClientsTreeView()
        {
            TreeViewColumn col = new TreeViewColumn();

            CellRendererPixbuf iconCell = new CellRendererPixbuf();
            col.PackStart(iconCell, false);
            col.SetCellDataFunc(iconCell, RenderIcon);
            
            ClientsTreeView.AppendColumn(col);

            CellRendererText clientCell = new CellRendererText();
	        TreeViewColumn clientColumn = new TreeViewColumn("Клиент", clientCell);
	        clientColumn.PackStart(clientCell, false);
	        clientColumn.SetCellDataFunc(clientCell, RenderUsername);
	        
	        ClientsTreeView.AppendColumn(clientColumn);      
        }
        
        private void FillClientsTreeView()
        {
            // The selected path is read before the model is replaced and reselected afterwards. It
            // is a position, so after clients are added, removed or renamed, the same row number,
            // not necessarily the same client, ends up selected.
            var cursor = GetCursor(ClientsTreeView);            

            // Store layout is 0 display name, 1 ClientID, 2 Disabled, 3 ReelAutoconfirm, with rows
            // sorted by DisplayName. FilterTree reads column 0, the render functions read column
            // 1, and GetSelectedClient and ShowAttribbutesEntry read the rest.
            var list = new ListStore(typeof(string), typeof(Guid), typeof(bool), typeof(bool));
            
            AppCMS.Cm.Clients.OrderBy(x => x.DisplayName).ToList()
                    .ForEach(cl => list.AppendValues(cl.DisplayName, cl.ClientID, cl.Disabled, cl.ReelAutoconfirm));

            // Each rebuild wraps the new store in a new filter, and FilterTree decides row
            // visibility from the current search text.
            _filter = new TreeModelFilter(list, null) { VisibleFunc = FilterTree };            
            ClientsTreeView.Model = _filter;
            
            ClientsTreeView.Selection.SelectPath(cursor);            
        }

        /// <summary>
        /// Picks the stock icon from the client's PlayersCount in AppCMS.Cm: above zero gives
        /// cms-user-active, otherwise cms-user-notactive.
        /// </summary>
        void RenderIcon(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var pl = AppCMS.Cm.GetClientByID((Guid)model.GetValue(iter, 1));
            var renderer = cell as CellRendererPixbuf;
            if (renderer != null)
            {
                var count = pl.PlayersCount;
                renderer.StockId = count > 0 ? "cms-user-active" : "cms-user-notactive";
            }
        }

        /// <summary>
        /// Text and color come from the client object in AppCMS.Cm rather than from store columns 0
        /// and 2, so the row shows the name and Disabled state current at draw time.
        /// </summary>
        void RenderUsername(TreeViewColumn column, CellRenderer cell, TreeModel model, TreeIter iter)
        {
            var pl = AppCMS.Cm.GetClientByID((Guid)model.GetValue(iter, 1));
            var renderer = cell as CellRendererText;
            if (renderer != null)
            {
                renderer.Text = pl.DisplayName;
                renderer.Foreground = pl.Disabled ? ColorClientDisabled : ColorClientEnabled;
            }
        }
              
        /// <summary>
        /// Matches the search text against the display name in column 0, ignoring case, by
        /// upper-casing both and using an ordinal IndexOf. For example, search text abc keeps the
        /// row My ABC Shop, because MY ABC SHOP contains ABC at index 3. Empty search text, a null
        /// model or a zero iterator keeps the row visible.
        /// </summary>
        private bool FilterTree(TreeModel model, TreeIter iter)
        {
            string client;
            if (model != null && !iter.Equals(TreeIter.Zero))
                client = (string)model.GetValue(iter, 0);
            else
                return true;

            if (String.IsNullOrEmpty(FindByClientEntry.Text))
                return true;

            if ((client.ToUpper().IndexOf(FindByClientEntry.Text.ToUpper(), StringComparison.Ordinal)) > -1)
                return true;

            return false;
        }

        /// <summary>
        /// Copies the name and ReelAutoconfirm of the selected row into the editors. With no
        /// selection, the editors keep whatever they held.
        /// </summary>
        private void ShowAttribbutesEntry()
        {
            TreeModel model;
            TreeIter iter;

            if (ClientsTreeView.Selection.GetSelected(out model, out iter))
            {
                UserEntry.Text = (string)model.GetValue(iter, 0);
	            ReelAutoconfirmCheckBox.Active = (bool)model.GetValue(iter, 3);	            
            }
        }

        /// <summary>
        /// Called from OnClientsAttribbutesChanged: enables Save and Refresh and shows the editing
        /// message.
        /// </summary>
        private void ShowAttributesAction()
        {
            ShowStatusBar(" Редактирование начато ");
            cmsSaveAction.Sensitive = true;
            cmsRefreshAction.Sensitive = true;
        }

        /// <summary>
        /// Disables Save and Refresh and clears the status message; used whenever the editors are
        /// reloaded from the selected row.
        /// </summary>
        private void HideAttributesAction()
        {
            cmsSaveAction.Sensitive = false;
            cmsRefreshAction.Sensitive = false;

            ShowStatusBar(String.Empty);
        }

        /// <summary>
        /// Pops context 1 before pushing, so each call replaces the message pushed by the previous
        /// call instead of stacking on it.
        /// </summary>
        private void ShowStatusBar(string message)
        {
            ClientStatusBar.Pop(1);
            ClientStatusBar.Push(1, message);
        }

        /// <summary>
        /// The client list is filled first because account loading and the editors read the
        /// selection that FillClientsTreeView restores.
        /// </summary>
        private void Update()
        {
            FillClientsTreeView();
            FillUserAccountsTreeView();
            ShowAttribbutesEntry();
            HideAttributesAction();
        }
        
        /// <summary>
        /// Returns the path of the selected row, or the first path when nothing is selected, so a
        /// rebuild with no earlier selection selects the first row.
        /// </summary>
        private static TreePath GetCursor(TreeView treeView)
        {
            TreeIter iter;
            var treePath = TreePath.NewFirst();

            if (treeView.Selection.GetSelected(out iter))           
                treePath = treeView.Model.GetPath(iter);

            return treePath;
        }

        /// <summary>
        /// Inserts a point-tree group under Guid.Empty named after the new client's default display
        /// name, then the client itself. The generated groupId is not kept anywhere else here. The
        /// tree view is not touched; it changes only when Update runs.
        /// </summary>
        private void OnClientAddActionActivated(object sender, EventArgs e)
        {
            var client = new ClientTreeNode();            

            var groupId = Guid.NewGuid();
            AppCMS.Db.PointsTree.Insert(groupId, Guid.Empty, client.DisplayName, false);
            AppCMS.Cm.InsertClient(client.ClientID, client.DisplayName, client.ReelAutoconfirm);

            ShowStatusBar("Клиент добавлен ");
        }
        
        /// <summary>
        /// Deletes by ClientID through AppCMS.Cm. A row whose ID is empty makes GetSelectedClient
        /// return null, and nothing happens.
        /// </summary>
        private void OnClientRemoveActionActivated(object sender, EventArgs e)
        {
            var client = GetSelectedClient();
            if (client != null)
            {
                AppCMS.Cm.DeleteClient(client.ClientID);
                ShowStatusBar("Клиент удалён ");
            }
        }

        /// <summary>
        /// Saves the name from UserEntry and the auto-confirm checkbox, keeps the row's Disabled
        /// flag, then calls AppCMS.Cm.Update.
        /// </summary>
        private void OnClientSaveActionActivated(object sender, EventArgs e)
        {
            var client = GetSelectedClient();
            if (client != null)
            {
                AppCMS.Cm.UpdateClient(client.ClientID, UserEntry.Text, client.Disabled, ReelAutoconfirmCheckBox.Active);
                AppCMS.Cm.Update();
                ShowStatusBar(" Данные сохранены ");
            }
        }

        /// <summary>
        /// Discards edits by reloading the editors from the selected row and disabling Save and
        /// Refresh again.
        /// </summary>
        private void OnClientRefreshActionActivated(object sender, EventArgs e)
        {
            ShowAttribbutesEntry();
            HideAttributesAction();
        }

        /// <summary>
        /// Re-runs FilterTree over every row of the current filter after each change to the search
        /// text.
        /// </summary>
        private void OnFindByClientEntryChanged(object sender, EventArgs e)
        {
            _filter.Refilter();
        }

        /// <summary>
        /// A new selection reloads the editors and the account table, dropping unsaved edits, and
        /// disables Save and Refresh.
        /// </summary>
        private void OnClientsTreeViewCursorChanged(object sender, EventArgs e)
        {
            ShowAttribbutesEntry();
            FillUserAccountsTreeView();
            HideAttributesAction();
        }

        private void OnClientsAttribbutesChanged(object sender, EventArgs e)
        {
            ShowAttributesAction();
        }

        /// <summary>
        /// With empty search text, FilterTree accepts every row on the next refilter.
        /// </summary>
        private void OnClearButtonClicked(object sender, EventArgs e)
        {
            FindByClientEntry.Text = String.Empty;
        }

        /// <summary>
        /// Builds a ClientTreeNode from store columns 0 to 3 of the selected row. Returns null when
        /// nothing is selected or when the ID is null or Guid.Empty, since a null ID becomes
        /// default(Guid), which equals Guid.Empty.
        /// </summary>
        private ClientTreeNode GetSelectedClient()
        {
            ClientTreeNode client = null;
            TreeModel model;
            TreeIter iter;
            TreeSelection selection = ClientsTreeView.Selection;

            if (selection.GetSelected(out model, out iter))
            {
                var clientId = model.GetValue(iter, 1) == null ? default(Guid) : (Guid)model.GetValue(iter, 1);
                if (clientId == Guid.Empty)
                    return null;

                var name = model.GetValue(iter, 0) as string;                
                var disabled = (bool)model.GetValue(iter, 2);
                var reelAutoconfirm = (bool)model.GetValue(iter, 3);
                client = new ClientTreeNode(clientId, name, disabled, reelAutoconfirm, 0);
            }
            return client;
        }

        /// <summary>
        /// Returns the UserAccount object from column 0 of the selected account row, or null when
        /// nothing is selected.
        /// </summary>
        private DbLayer.DTO.UserAccount GetSelectedUserAccount()
        {
            DbLayer.DTO.UserAccount userAccount = null;
            TreeModel model;
            TreeIter iter;
            TreeSelection selection = UserAccountsTreeView.Selection;

            if (selection.GetSelected(out model, out iter))
            {
                userAccount = model.GetValue(iter, 0) as DbLayer.DTO.UserAccount;
            }
            return userAccount;
        }

        [global::System.IdentityModel.Services.ClaimsPrincipalPermission(global::System.Security.Permissions.SecurityAction.Demand, Resource = "UserAccountsResource", Operation = "Add")]
        private void OnUserAccountsAddButtonClicked(object sender, EventArgs e)
        {
            // Demand throws when the claims authorization check denies the Add operation on
            // UserAccountsResource, so nothing below runs for that user.
            new global::System.IdentityModel.Services.ClaimsPrincipalPermission("UserAccountsResource", "Add").Demand();
            var client = GetSelectedClient();
            if (client != null)
            {
                // The register window is tied to the selected client's ID. Its Registered event
                // appends the new account through OnRegistered.
                var userAccountWindow = new RegisterWindow(client.ClientID);
                userAccountWindow.Registered += OnRegistered;
                userAccountWindow.Show();
            }
        }

        [global::System.IdentityModel.Services.ClaimsPrincipalPermission(global::System.Security.Permissions.SecurityAction.Demand, Resource = "UserAccountsResource", Operation = "Update")]
        private void OnUserAccountsUpdateButtonClicked(object sender, EventArgs e)
        {
            new global::System.IdentityModel.Services.ClaimsPrincipalPermission("UserAccountsResource", "Update").Demand();
            var userAccount = GetSelectedUserAccount();
            if (userAccount == null)
            {
                ShowMessageDialog(MessageType.Info, ButtonsType.Ok, "Необходимо выбрать пользователя для редактирования");
                return;
            }
            // The editor gets the stored UserAccount object, and its Edited event rewrites the
            // selected row through OnEdited.
            var userAccountWindow = new EditorUserWindow(userAccount);
            userAccountWindow.Edited += OnEdited;
            userAccountWindow.Show();
        }

        [global::System.IdentityModel.Services.ClaimsPrincipalPermission(global::System.Security.Permissions.SecurityAction.Demand, Resource = "UserAccountsResource", Operation = "Delete")]
        private void OnUserAccountsDeleteButtonClicked(object sender, EventArgs e)
        {
            new global::System.IdentityModel.Services.ClaimsPrincipalPermission("UserAccountsResource", "Delete").Demand();
            var userAccount = GetSelectedUserAccount();
            if (userAccount == null)
            {
                ShowMessageDialog(MessageType.Info, ButtonsType.Ok, "Необходимо выбрать пользователя для удаления");
                return;
            }
            // Deleting the account the current user logged in with is refused;
            // IsCurrentLoggedUserAccount matches by login.
            if (IsCurrentLoggedUserAccount(userAccount))
            {
                ShowMessageDialog(MessageType.Error, ButtonsType.Ok, "Нельзя удалить пользователя, под которым вы залогинены");
                return;
            }

            var responseType = ShowMessageDialog(
                MessageType.Question, ButtonsType.OkCancel,
                string.Format("Вы действительно хотите удалить пользователя \"{0}\"?", userAccount.Login)
            );

            // ShowMessageDialog returns the raw Run value, so the result is compared as an int.
            // The row is removed from the store only after the database delete returns, and only
            // if a row is still selected.
            if (responseType == (int) ResponseType.Ok)
            {
                AppCMS.Db.UserAccounts.DeleteUserAccount(userAccount.Id);

                TreeModel model;
                TreeIter iter;
                if (UserAccountsTreeView.Selection.GetSelected(out model, out iter))
                {
                    ((ListStore)model).Remove(ref iter);
                    
                    ShowStatusBar(string.Format("Удален пользователь {0}",  userAccount.Login));
                }
            }
        }

        /// <summary>
        /// Выполняется, когда зарегистрирован новый пользователь
        /// </summary>
        private void OnRegistered(object sender, RegisteredEventArgs e)
        {
            var userAccount = e.UserAccount;
            var name = userAccount.Name;
            var login = userAccount.Login;
            var _system = (from uac in userAccount.UserClaims
                where uac.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system"
                select uac).FirstOrDefault();
            var _role = (from uac in userAccount.UserClaims
                where uac.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"
                select uac).FirstOrDefault();
            var system = _system != null ? _system.Value : string.Empty;
            var role = _role != null ? _role.Value : string.Empty;
            
            // Appends by casting the current model, so the account view must already hold the
            // ListStore built by FillUserAccountsTreeView.
            var list = (ListStore)UserAccountsTreeView.Model;
            list.AppendValues(userAccount, name, login, system, role);
            UserAccountsTreeView.Model = list;
            
            ShowStatusBar(string.Format("Добавлен пользователь {0}", login));
        }

        /// <summary>
        /// Выполняется, когда отредактирован пользователь
        /// </summary>
        private void OnEdited(object sender, EditedEventArgs e)
        {
            // Writes into whichever account row is selected when the event arrives, replacing all
            // five columns in the FillUserAccountsTreeView layout.
            TreeModel model;
            TreeIter iter;            
            if (UserAccountsTreeView.Selection.GetSelected(out model, out iter))
            {
                var userAccount = e.UserAccount;
                var name = userAccount.Name;
                var login = userAccount.Login;
                var _system = (from uac in userAccount.UserClaims
                    where uac.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system"
                    select uac).FirstOrDefault();
                var _role = (from uac in userAccount.UserClaims
                    where uac.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role"
                    select uac).FirstOrDefault();
                var system = _system != null ? _system.Value : string.Empty;
                var role = _role != null ? _role.Value : string.Empty;

                var list = (ListStore)model;
                list.SetValue(iter, 0, (object)userAccount);
                list.SetValue(iter, 1, (object)name);
                list.SetValue(iter, 2, (object)login);
                list.SetValue(iter, 3, (object)system);
                list.SetValue(iter, 4, (object)role);
                
                ShowStatusBar(string.Format("Отредактирован пользователь {0}", login));
            }            
        }

        /// <summary>
        /// Проверка, является ли данный UserAccount тем же самым, под которым залогинился текущий пользователь
        /// </summary>        
        private static bool IsCurrentLoggedUserAccount(DbLayer.DTO.UserAccount userAccount)
        {
            // Compares logins only. If the thread principal's identity is not a CmsIdentity, the
            // account counts as not the current one.
            var identity = Thread.CurrentPrincipal.Identity as CmsIdentity;
            if (identity != null && identity.Login == userAccount.Login)            
                return true;            
            else            
                return false;
        }

        /// <summary>
        /// Отобразить MessageDialog на экране
        /// </summary>
        private static int ShowMessageDialog(Gtk.MessageType messageType, Gtk.ButtonsType buttonsType, string text)
        {
            // A hidden window serves as the dialog's parent. Run blocks in a nested main loop
            // until a button is pressed or the dialog is closed, returns the response as an int,
            // and the dialog is destroyed afterwards.
            var temporaryWindow = new Window(string.Empty);
            temporaryWindow.SetPosition(WindowPosition.CenterAlways);
            temporaryWindow.Visible = false;
            var dialog = new MessageDialog(temporaryWindow,
                                           DialogFlags.DestroyWithParent,
                                           messageType,
                                           buttonsType,
                                           text);
            int responseType = dialog.Run();
            dialog.Destroy();
            return responseType;
        }

        [global::System.IdentityModel.Services.ClaimsPrincipalPermission(global::System.Security.Permissions.SecurityAction.Demand, Resource = "UserAccountsResource", Operation = "ViewLogs")]
        private void OnJournalButtonClicked(object sender, EventArgs e)
        {
            // The same claims demand as the attribute, for the ViewLogs operation, made before the
            // journal window opens.
            new global::System.IdentityModel.Services.ClaimsPrincipalPermission("UserAccountsResource", "ViewLogs").Demand();
            var journalWindow = new JournalWindow();
            journalWindow.Show();
        }
    }
}
