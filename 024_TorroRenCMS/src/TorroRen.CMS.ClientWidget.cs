/*
 * Builds ClientWidget's widget tree in code and connects its event handlers; the constructor calls
 * Build before it touches any of these fields. The top level is a vertical box: a toolbar with
 * save, refresh and remove actions from a UIManager, then a search row, then a framed table with a
 * label and the client combo entry. At the bottom come the copy and show/hide buttons, with the
 * scrolled users tree view above them. Handlers are attached after the layout is complete and the
 * widgets are shown.
 */
namespace TorroRen.CMS
{
    public partial class ClientWidget
    {
        /// <summary>
        /// Holds the action group and turns the UI description below into the toolbar widget.
        /// </summary>
        private global::Gtk.UIManager UIManager;
        /// <summary>
        /// Toolbar actions; ShowAttributesAction and HideAttributesAction switch the Sensitive flag
        /// of save and refresh.
        /// </summary>
        private global::Gtk.Action ClientSaveAction;
        private global::Gtk.Action ClientRefreshAction;
        private global::Gtk.Action ClientRemoveAction;
        private global::Gtk.VBox vboxClient;
        private global::Gtk.Toolbar toolbarClient;
        private global::Gtk.VBox vbox3;
        private global::Gtk.HBox hboxFindClient;
        private global::Gtk.Image FindClientImage;
        /// <summary>
        /// Search text; OnClientFindEntryChanged matches it against client display names.
        /// </summary>
        private global::Gtk.Entry ClienFindEntry;
        private global::Gtk.Button ClearButton;
        private global::Gtk.HBox hboxClientData;
        private global::Gtk.Frame frameClientData;
        private global::Gtk.Alignment GtkAlignment1;
        private global::Gtk.Table ClientPropsTable;
        /// <summary>
        /// Lists the clients; its text entry also serves as the name input for saving and creating
        /// clients.
        /// </summary>
        private global::Gtk.ComboBoxEntry ClientComboBoxEntry;
        private global::Gtk.Label ClientLabel;
        private global::Gtk.Label GtkLabel3;
        private global::Gtk.HBox hbox1;
        private global::Gtk.Button btnCopyLogin;
        private global::Gtk.Button btnCopyPassword;
        private global::Gtk.Button bthShowHidePassword;
        private global::Gtk.ScrolledWindow GtkScrolledWindow;
        /// <summary>
        /// Shows name, login and password of the group's users from a three-column store.
        /// </summary>
        private global::Gtk.TreeView UsersTreeView;

        protected virtual void Build()
        {
            // Initializes the Stetic runtime for this widget and attaches the container helper
            // that later receives the UIManager.
            global::Stetic.Gui.Initialize(this);
            global::Stetic.BinContainer container = global::Stetic.BinContainer.Attach(this);
            this.UIManager = new global::Gtk.UIManager();
            // The three actions go into one group inserted at position 0 of the UIManager.
            global::Gtk.ActionGroup actionGroup = new global::Gtk.ActionGroup("Default");
            // Each action gets a stock icon id, and its label is passed through Catalog.GetString
            // for translation lookup.
            this.ClientSaveAction = new global::Gtk.Action("ClientSaveAction", null, global::Mono.Unix.Catalog.GetString("Сохранить изменения"), "gtk-save");
            actionGroup.Add(this.ClientSaveAction, null);
            this.ClientRefreshAction = new global::Gtk.Action("ClientRefreshAction", null, global::Mono.Unix.Catalog.GetString("Отменить"), "gtk-refresh");
            actionGroup.Add(this.ClientRefreshAction, null);
            this.ClientRemoveAction = new global::Gtk.Action("ClientRemoveAction", null, global::Mono.Unix.Catalog.GetString("Удалить"), "gtk-remove");
            actionGroup.Add(this.ClientRemoveAction, null);
            this.UIManager.InsertActionGroup(actionGroup, 0);
            // Zero size requests let the parent decide the size from the children's own requests.
            this.WidthRequest = 0;
            this.HeightRequest = 0;
            this.Name = "TorroRen.CMS.ClientWidget";

            this.vboxClient = new global::Gtk.VBox();
            this.vboxClient.Name = "vboxClient";
            this.vboxClient.Spacing = 6;

            // Toolitem names match the action names, so GetWidget("/toolbarClient") returns a
            // toolbar with save, refresh and remove in that order.
            this.UIManager.AddUiFromString("<ui><toolbar name='toolbarClient'><toolitem name='ClientSaveAction' action='ClientSaveAction'/><toolitem name='ClientRefreshAction' action='ClientRefreshAction'/><toolitem name='ClientRemoveAction' action='ClientRemoveAction'/></toolbar></ui>");
            this.toolbarClient = (global::Gtk.Toolbar)this.UIManager.GetWidget("/toolbarClient");
            this.toolbarClient.Name = "toolbarClient";
            // With no overflow arrow, toolbar items that do not fit get no overflow menu.
            this.toolbarClient.ShowArrow = false;
            this.vboxClient.Add(this.toolbarClient);
            // Box child properties are set through the indexer after Add; Expand and Fill false
            // keep the toolbar at its natural height at the top.
            global::Gtk.Box.BoxChild toolbarChild = (global::Gtk.Box.BoxChild)this.vboxClient[this.toolbarClient];
            toolbarChild.Position = 0;
            toolbarChild.Expand = false;
            toolbarChild.Fill = false;

            this.vbox3 = new global::Gtk.VBox();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;

            this.hboxFindClient = new global::Gtk.HBox();
            this.hboxFindClient.Name = "hboxFindClient";
            this.hboxFindClient.Spacing = 6;

            this.FindClientImage = new global::Gtk.Image();
            this.FindClientImage.Name = "FindClientImage";
            this.FindClientImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-find", global::Gtk.IconSize.Menu);
            this.hboxFindClient.Add(this.FindClientImage);
            global::Gtk.Box.BoxChild findImageChild = (global::Gtk.Box.BoxChild)this.hboxFindClient[this.FindClientImage];
            findImageChild.Position = 0;
            findImageChild.Expand = false;
            findImageChild.Fill = false;
            // Padding of 5 on each side of the search icon.
            findImageChild.Padding = ((uint)(5));

            this.ClienFindEntry = new global::Gtk.Entry();
            this.ClienFindEntry.CanFocus = true;
            this.ClienFindEntry.Name = "ClienFindEntry";
            this.ClienFindEntry.IsEditable = true;
            // InvisibleChar is used only when Visibility is turned off; the search entry keeps its
            // text visible.
            this.ClienFindEntry.InvisibleChar = '●';
            this.hboxFindClient.Add(this.ClienFindEntry);
            global::Gtk.Box.BoxChild findEntryChild = (global::Gtk.Box.BoxChild)this.hboxFindClient[this.ClienFindEntry];
            // The entry keeps default Expand and Fill, so it takes the width left between the icon
            // and the clear button.
            findEntryChild.Position = 1;

            this.ClearButton = new global::Gtk.Button();
            this.ClearButton.CanFocus = true;
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.UseUnderline = true;
            global::Gtk.Image clearImage = new global::Gtk.Image();
            clearImage.Pixbuf = global::Stetic.IconLoader.LoadIcon(this, "gtk-clear", global::Gtk.IconSize.Menu);
            this.ClearButton.Image = clearImage;
            this.hboxFindClient.Add(this.ClearButton);
            global::Gtk.Box.BoxChild clearButtonChild = (global::Gtk.Box.BoxChild)this.hboxFindClient[this.ClearButton];
            clearButtonChild.Position = 2;
            clearButtonChild.Expand = false;
            clearButtonChild.Fill = false;
            // Padding of 10 separates the clear button from the entry and the box edge.
            clearButtonChild.Padding = ((uint)(10));

            this.vbox3.Add(this.hboxFindClient);
            global::Gtk.Box.BoxChild findBoxChild = (global::Gtk.Box.BoxChild)this.vbox3[this.hboxFindClient];
            findBoxChild.Position = 0;
            findBoxChild.Expand = false;
            findBoxChild.Fill = false;

            this.vboxClient.Add(this.vbox3);
            global::Gtk.Box.BoxChild vbox3Child = (global::Gtk.Box.BoxChild)this.vboxClient[this.vbox3];
            vbox3Child.Position = 1;
            vbox3Child.Expand = false;
            vbox3Child.Fill = false;

            this.hboxClientData = new global::Gtk.HBox();
            this.hboxClientData.Name = "hboxClientData";
            this.hboxClientData.Spacing = 5;

            this.frameClientData = new global::Gtk.Frame();
            this.frameClientData.Name = "frameClientData";
            this.frameClientData.ShadowType = global::Gtk.ShadowType.Out;

            this.GtkAlignment1 = new global::Gtk.Alignment(0F, 0F, 1F, 1F);
            this.GtkAlignment1.Name = "GtkAlignment1";
            this.GtkAlignment1.LeftPadding = ((uint)(12));

            // One row, two columns: the combo is attached to columns 1–2, and the label keeps the
            // default attach of columns 0–1.
            this.ClientPropsTable = new global::Gtk.Table(((uint)(1)), ((uint)(2)), false);
            this.ClientPropsTable.Name = "ClientPropsTable";
            this.ClientPropsTable.RowSpacing = ((uint)(6));
            this.ClientPropsTable.ColumnSpacing = ((uint)(6));

            // NewText creates a combo with its own text model and renderer; FillClientComboBox
            // later clears both and installs its own.
            this.ClientComboBoxEntry = global::Gtk.ComboBoxEntry.NewText();
            this.ClientComboBoxEntry.Name = "ClientComboBoxEntry";
            this.ClientPropsTable.Add(this.ClientComboBoxEntry);
            global::Gtk.Table.TableChild comboChild = (global::Gtk.Table.TableChild)this.ClientPropsTable[this.ClientComboBoxEntry];
            comboChild.LeftAttach = ((uint)(1));
            comboChild.RightAttach = ((uint)(2));
            comboChild.YOptions = global::Gtk.AttachOptions.Fill;

            this.ClientLabel = new global::Gtk.Label();
            // A fixed width of 102 sets the width of the label column.
            this.ClientLabel.WidthRequest = 102;
            this.ClientLabel.Name = "ClientLabel";
            this.ClientLabel.Xalign = 0F;
            this.ClientLabel.LabelProp = global::Mono.Unix.Catalog.GetString("Клиент");
            this.ClientPropsTable.Add(this.ClientLabel);
            global::Gtk.Table.TableChild labelChild = (global::Gtk.Table.TableChild)this.ClientPropsTable[this.ClientLabel];
            labelChild.XOptions = global::Gtk.AttachOptions.Fill;
            labelChild.YOptions = global::Gtk.AttachOptions.Fill;

            this.GtkAlignment1.Add(this.ClientPropsTable);
            this.frameClientData.Add(this.GtkAlignment1);

            this.GtkLabel3 = new global::Gtk.Label();
            this.GtkLabel3.Name = "GtkLabel3";
            this.GtkLabel3.UseMarkup = true;
            // The frame label uses markup but no text is set on it.
            this.frameClientData.LabelWidget = this.GtkLabel3;

            this.hboxClientData.Add(this.frameClientData);
            global::Gtk.Box.BoxChild frameChild = (global::Gtk.Box.BoxChild)this.hboxClientData[this.frameClientData];
            frameChild.Position = 0;
            // Padding of 10 around the frame inside its row; the row gets 5 more on top and
            // bottom.
            frameChild.Padding = ((uint)(10));

            this.vboxClient.Add(this.hboxClientData);
            global::Gtk.Box.BoxChild clientDataChild = (global::Gtk.Box.BoxChild)this.vboxClient[this.hboxClientData];
            clientDataChild.Position = 2;
            clientDataChild.Expand = false;
            clientDataChild.Fill = false;
            clientDataChild.Padding = ((uint)(5));

            this.hbox1 = new global::Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.btnCopyLogin = new global::Gtk.Button();
            this.btnCopyLogin.CanFocus = true;
            this.btnCopyLogin.Name = "btnCopyLogin";
            this.btnCopyLogin.UseUnderline = true;
            this.btnCopyLogin.Label = global::Mono.Unix.Catalog.GetString("Копировать логин");
            this.hbox1.Add(this.btnCopyLogin);
            global::Gtk.Box.BoxChild copyLoginChild = (global::Gtk.Box.BoxChild)this.hbox1[this.btnCopyLogin];
            copyLoginChild.Position = 0;

            this.btnCopyPassword = new global::Gtk.Button();
            this.btnCopyPassword.CanFocus = true;
            this.btnCopyPassword.Name = "btnCopyPassword";
            this.btnCopyPassword.UseUnderline = true;
            this.btnCopyPassword.Label = global::Mono.Unix.Catalog.GetString("Копировать пароль");
            this.hbox1.Add(this.btnCopyPassword);
            global::Gtk.Box.BoxChild copyPasswordChild = (global::Gtk.Box.BoxChild)this.hbox1[this.btnCopyPassword];
            copyPasswordChild.Position = 1;

            this.bthShowHidePassword = new global::Gtk.Button();
            this.bthShowHidePassword.CanFocus = true;
            this.bthShowHidePassword.Name = "bthShowHidePassword";
            this.bthShowHidePassword.UseUnderline = true;
            this.bthShowHidePassword.Label = global::Mono.Unix.Catalog.GetString("Показать/скрыть пароль");
            this.hbox1.Add(this.bthShowHidePassword);
            global::Gtk.Box.BoxChild showHideChild = (global::Gtk.Box.BoxChild)this.hbox1[this.bthShowHidePassword];
            showHideChild.Position = 2;

            this.vboxClient.Add(this.hbox1);
            global::Gtk.Box.BoxChild hbox1Child = (global::Gtk.Box.BoxChild)this.vboxClient[this.hbox1];
            // End-packed children are placed from the bottom up in list order, so the buttons
            // (position 3) sit at the bottom and the tree view (position 4) sits above them.
            hbox1Child.PackType = global::Gtk.PackType.End;
            hbox1Child.Position = 3;
            hbox1Child.Expand = false;
            hbox1Child.Fill = false;

            this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;

            this.UsersTreeView = new global::Gtk.TreeView();
            this.UsersTreeView.CanFocus = true;
            this.UsersTreeView.Name = "UsersTreeView";
            this.GtkScrolledWindow.Add(this.UsersTreeView);

            this.vboxClient.Add(this.GtkScrolledWindow);
            global::Gtk.Box.BoxChild scrolledChild = (global::Gtk.Box.BoxChild)this.vboxClient[this.GtkScrolledWindow];
            scrolledChild.PackType = global::Gtk.PackType.End;
            // The scrolled window is the only child left with default Expand and Fill, so it takes
            // all spare vertical space.
            scrolledChild.Position = 4;

            // Children are shown with ShowAll before the widget itself is shown.
            this.Add(this.vboxClient);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            // Hands the UIManager to the container helper created at the start.
            container.SetUiManager(UIManager);
            this.Show();
            // Because the constructor runs Build before Update, these handlers, including the
            // combo's Changed, are already connected when the first fill selects a row.
            this.ClientSaveAction.Activated += new global::System.EventHandler(this.OnSaveActionActivated);
            this.ClientRefreshAction.Activated += new global::System.EventHandler(this.OnClientRefreshActionActivated);
            this.ClientRemoveAction.Activated += new global::System.EventHandler(this.OnClientRemoveActionActivated);
            this.ClienFindEntry.Changed += new global::System.EventHandler(this.OnClientFindEntryChanged);
            this.ClearButton.Clicked += new global::System.EventHandler(this.OnClearButtonClicked);
            this.ClientComboBoxEntry.Changed += new global::System.EventHandler(this.OnClientComboBoxEntryChanged);
            this.btnCopyLogin.Clicked += new global::System.EventHandler(this.OnBtnCopyLoginClicked);
            this.btnCopyPassword.Clicked += new global::System.EventHandler(this.OnBtnCopyPasswordClicked);
            this.bthShowHidePassword.Clicked += new global::System.EventHandler(this.OnBthShowHidePasswordClicked);
        }
    }
}
