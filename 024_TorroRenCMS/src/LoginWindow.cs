/*
 * Builds and shows a login window. The Login button checks both entries for blank input, looks up
 * the account by login and password through AppCMS.Db, and wraps it in a CmsIdentity with the
 * client's display name and every stored claim. An identity that reports itself unauthenticated is
 * refused with a message. Otherwise the window hides, raises Logged with the identity and the
 * checkbox state, and destroys itself. The second constructor pre-fills both entries, ticks the
 * checkbox and focuses the button.
 */
using System;
using Gtk;
using DbLayer.DTO;
using System.Linq;
using System.Security.Claims;
using Mono.Unix;
using TorroRen.CMS.Authorization;
using Action = System.Action;

namespace TorroRen.CMS
{
    public class LoginWindow : Window
    {
        private Alignment alignment1;
        private VBox vbox1;
        private Label LoginLabel;
        private Entry LoginEntry;
        private Label PasswordLabel;
        private Entry PasswordEntry;
        /// <summary>
        /// Hidden until SetErrorText receives non-empty text.
        /// </summary>
        private ErrorViewWidget ErrorView;
        private HBox hbox1;
        private CheckButton SaveCheckButton;
        private Button LoginButton;

        /// <summary>
        /// Raised only after a successful login, with the identity and whether the checkbox was
        /// ticked.
        /// </summary>
        public event EventHandler<LoggedEventArgs> Logged;

        public LoginWindow() : base(WindowType.Toplevel)
        {
            Build ();

            // CenterAlways overrides the CenterOnParent set in Build; the red colour applies to
            // every later error message.
            this.SetPosition(WindowPosition.CenterAlways);
            this.ErrorView.ForegroundColor = "red";
        }

        /// <summary>
        /// Setting both texts fires the Changed handlers, which only clear the error. Ticking the
        /// checkbox keeps MustSave true unless the user unticks it, and focusing the button lets
        /// keyboard activation submit at once.
        /// </summary>
        public LoginWindow(string login, string password) : base(WindowType.Toplevel)
        {
            Build ();

            this.SetPosition(WindowPosition.CenterAlways);
            this.ErrorView.ForegroundColor = "red";

            LoginEntry.Text = login;
            PasswordEntry.Text = password;
            SaveCheckButton.Active = true;
            LoginButton.GrabFocus();
        }

        /// <summary>
        /// IsNullOrWhiteSpace means a password made only of spaces is rejected before any database
        /// call.
        /// </summary>
        private void OnLoginButtonClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LoginEntry.Text))
            {
                SetErrorText("Поле \"Логин\" не может быть пустым");
                return;
            }

            if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                SetErrorText("Поле \"Пароль\" не может быть пустым");
                return;
            }

            // A null result covers both an unknown login and a wrong password, so one message
            // serves both.
            UserAccount userAccount = AppCMS.Db.UserAccounts.GetUserAccount(LoginEntry.Text, PasswordEntry.Text);
            if (userAccount == null)
            {
                SetErrorText("Неверный логин или пароль");
                return;
            }

            // A missing client gives an empty display name instead of failing.
            ClientData client = AppCMS.Db.Clients.GetClient(userAccount.ClientId);
            string username = null == client ? String.Empty : client.DisplayName;
            // Every stored claim becomes a Claim with the same type and value.
            var roles = userAccount.UserClaims.Select(x => new Claim(x.Type, x.Value));
            // The identity stores the login and password as typed into the entries.
            var cmsIdentity = new CmsIdentity(userAccount.Id, userAccount.Name, username, roles)
            {
                Login = LoginEntry.Text,
                Password = PasswordEntry.Text
            };

            // The authentication decision belongs to CmsIdentity; when it refuses, the window
            // stays open with the message.
            if (!cmsIdentity.IsAuthenticated)
            {
                SetErrorText("Не является Desktop пользователем");
                return;
            }

            // Hidden before Logged runs and destroyed after it, so handlers can open the next
            // window while this one is off screen but still alive.
            Hide();
            var loggedEventArgs = new LoggedEventArgs(cmsIdentity, SaveCheckButton.Active);
            Logged?.Invoke(this, loggedEventArgs);
            Destroy();
        }

        private void OnLoginEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnPasswordEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        /// <summary>
        /// Empty or null text hides ErrorView; any other text shows it and replaces its contents.
        /// </summary>
        private void SetErrorText(string text)
        {
            ErrorView.Visible = !string.IsNullOrEmpty(text);
            ErrorView.Text = text;
        }

        /// <summary>
        /// Lays out a fixed-size window 250 pixels wide. Labels, entries and ErrorView stack at
        /// positions 0 to 4 of the vertical box, and the checkbox-and-button row sits at 5.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.WidthRequest = 250;
            this.Name = "TorroRen.CMS.LoginWindow";
            this.Title = Catalog.GetString("Авторизация");
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Resizable = false;
            this.AllowGrow = false;
            this.DefaultWidth = 250;

            this.alignment1 = new Alignment(0.5F, 0.5F, 1F, 1F);
            this.alignment1.Name = "alignment1";
            this.alignment1.LeftPadding = 10;
            this.alignment1.TopPadding = 10;
            this.alignment1.RightPadding = 10;
            this.alignment1.BottomPadding = 10;

            this.vbox1 = new VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;

            this.LoginLabel = new Label();
            this.LoginLabel.Name = "LoginLabel";
            this.LoginLabel.Xalign = 0F;
            this.LoginLabel.LabelProp = Catalog.GetString("Логин");
            this.vbox1.Add(this.LoginLabel);
            Box.BoxChild loginLabelChild = (Box.BoxChild)this.vbox1[this.LoginLabel];
            loginLabelChild.Position = 0;
            loginLabelChild.Expand = false;

            this.LoginEntry = new Entry();
            this.LoginEntry.CanFocus = true;
            this.LoginEntry.Name = "LoginEntry";
            this.LoginEntry.IsEditable = true;
            // Only the invisible character is set here; Visibility stays true, so the login
            // remains readable, unlike the password entry below.
            this.LoginEntry.InvisibleChar = '●';
            this.vbox1.Add(this.LoginEntry);
            Box.BoxChild loginEntryChild = (Box.BoxChild)this.vbox1[this.LoginEntry];
            loginEntryChild.Position = 1;
            loginEntryChild.Expand = false;
            loginEntryChild.Fill = false;

            this.PasswordLabel = new Label();
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Xalign = 0F;
            this.PasswordLabel.LabelProp = Catalog.GetString("Пароль");
            this.vbox1.Add(this.PasswordLabel);
            Box.BoxChild passwordLabelChild = (Box.BoxChild)this.vbox1[this.PasswordLabel];
            passwordLabelChild.Position = 2;
            passwordLabelChild.Expand = false;
            passwordLabelChild.Fill = false;

            this.PasswordEntry = new Entry();
            this.PasswordEntry.CanFocus = true;
            this.PasswordEntry.Name = "PasswordEntry";
            this.PasswordEntry.IsEditable = true;
            // Visibility false masks each typed character with the bullet.
            this.PasswordEntry.Visibility = false;
            this.PasswordEntry.InvisibleChar = '●';
            this.vbox1.Add(this.PasswordEntry);
            Box.BoxChild passwordEntryChild = (Box.BoxChild)this.vbox1[this.PasswordEntry];
            passwordEntryChild.Position = 3;
            passwordEntryChild.Expand = false;
            passwordEntryChild.Fill = false;

            this.ErrorView = new ErrorViewWidget();
            this.ErrorView.Events = Gdk.EventMask.ButtonPressMask;
            this.ErrorView.Name = "ErrorView";
            this.vbox1.Add(this.ErrorView);
            Box.BoxChild errorViewChild = (Box.BoxChild)this.vbox1[this.ErrorView];
            errorViewChild.Position = 4;

            this.hbox1 = new HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.SaveCheckButton = new CheckButton();
            this.SaveCheckButton.CanFocus = true;
            this.SaveCheckButton.Name = "SaveCheckButton";
            this.SaveCheckButton.Label = Catalog.GetString("Запомнить");
            this.SaveCheckButton.DrawIndicator = true;
            this.SaveCheckButton.UseUnderline = true;
            this.hbox1.Add(this.SaveCheckButton);
            Box.BoxChild saveCheckButtonChild = (Box.BoxChild)this.hbox1[this.SaveCheckButton];
            saveCheckButtonChild.Position = 0;
            saveCheckButtonChild.Expand = false;
            saveCheckButtonChild.Fill = false;

            this.LoginButton = new Button();
            this.LoginButton.CanFocus = true;
            this.LoginButton.Name = "LoginButton";
            this.LoginButton.UseUnderline = true;
            this.LoginButton.Label = Catalog.GetString("Войти");
            this.hbox1.Add(this.LoginButton);
            Box.BoxChild loginButtonChild = (Box.BoxChild)this.hbox1[this.LoginButton];
            // PackType.End puts the button at the right end of the row, away from the checkbox
            // packed at the start.
            loginButtonChild.PackType = PackType.End;
            loginButtonChild.Position = 1;
            loginButtonChild.Expand = false;
            loginButtonChild.Fill = false;

            this.vbox1.Add(this.hbox1);
            Box.BoxChild hboxChild = (Box.BoxChild)this.vbox1[this.hbox1];
            hboxChild.Position = 5;
            hboxChild.Expand = false;
            hboxChild.Fill = false;

            this.alignment1.Add(this.vbox1);
            this.Add(this.alignment1);
            // ShowAll makes every child visible, so ErrorView is hidden again below to avoid an
            // empty box before any error.
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }

            this.DefaultHeight = 239;
            this.ErrorView.Hide();
            // Constructing the window shows it, so callers need not call Show.
            this.Show();

            // Handlers are attached last, after the widgets exist; text set later by the second
            // constructor therefore triggers them.
            this.LoginEntry.Changed += OnLoginEntryChanged;
            this.PasswordEntry.Changed += OnPasswordEntryChanged;
            this.LoginButton.Clicked += OnLoginButtonClicked;
        }
    }
}
