/*
 * Creates a new user account for a given client in a Gtk form. The constructor preselects Desktop
 * as the system and Operator as the role. Add validates the entries in a fixed order, stops at the
 * first failure and shows its message, then checks that the login is unused. On success a fresh
 * Guid becomes the account Id and the owner of both claims. The account is inserted through
 * AppCMS.Db, Registered is raised with it, and the window is destroyed. Editing any entry clears
 * the shown error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using DbLayer.DTO;
using Gtk;
using NLog;

namespace TorroRen.CMS
{
    [SuppressMessage("ReSharper", "ArrangeMethodOrOperatorBody")]
    [SuppressMessage("ReSharper", "ArrangeThisQualifier")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.SpacingRules", "SA1020:IncrementDecrementSymbolsMustBePrecededBySpace", Justification = "Reviewed. Suppression is OK here.")]
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// Character limit for name, login and password, checked only after they are known to be
        /// non-blank.
        /// </summary>
        private const int LimitLength = 100;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Eight or more ASCII letters and digits with at least one of each. Because the length
        /// limit runs first, a valid password is 8 to 100 characters: "pass1234" passes and
        /// "password" fails.
        /// </summary>
        private readonly Regex _passwordPattern = new Regex(@"^(?=.*[A-Za-z])(?=.*\d)[A-Za-z\d]{8,}$");
        /// <summary>
        /// Client the new account belongs to, copied into its ClientId.
        /// </summary>
        private readonly Guid _clientId;
        private Alignment alignment1;
        private VBox vbox1;
        private Label NameLabel;
        private Entry NameEntry;
        private Label LoginLabel;
        private Entry LoginEntry;
        private Label PasswordLabel;
        private Entry PasswordEntry;
        private Label PasswordConfirmLabel;
        private Entry PasswordConfirmEntry;
        private Label SystemTypeLabel;
        private ComboBox SystemTypeCombobox;
        private Label RoleLabel;
        private ComboBox RoleCombobox;
        private ErrorViewWidget ErrorView;
        private HButtonBox hbuttonbox;
        private Button AddButton;
        private Button CancelButton;

        public event EventHandler<RegisteredEventArgs> Registered;

        public RegisterWindow(Guid clientId)
            : base(WindowType.Toplevel)
        {
            _clientId = clientId;

            Build();

            BuildSystemCombobox();
            BuildRoleCombobox();

            this.SetPosition(WindowPosition.CenterAlways);
            this.ErrorView.ForegroundColor = "red";
        }

        private void BuildSystemCombobox()
        {
            var listStore = new ListStore(typeof(string));
            listStore.AppendValues("Desktop");

            this.SystemTypeCombobox.Model = listStore;
            // Selects the only row, Desktop.
            this.SystemTypeCombobox.Active = 0;
        }

        private void BuildRoleCombobox()
        {
            var listStore = new ListStore(typeof(string));
            listStore.AppendValues("SuperAdmin");
            listStore.AppendValues("Admin");
            listStore.AppendValues("Operator");
            listStore.AppendValues("MusicEditor");

            this.RoleCombobox.Model = listStore;
            // Index 2 is Operator in the order appended above, so new users default to that role.
            this.RoleCombobox.Active = 2;
        }

        private void OnNameEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnLoginEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnPasswordEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnPasswordConfirmEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        /// <summary>
        /// Checks run in this order: blank name, login and password; their lengths; the password
        /// pattern; the confirmation match; and last the lookup for an existing login. The database
        /// is queried only for otherwise valid input.
        /// </summary>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NameEntry.Text))
            {
                SetErrorText("Поле \"Имя\" не может быть пустым");
                return;
            }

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

            if (NameEntry.Text.Length > LimitLength)
            {
                SetErrorText($"Длина поля \"Имя\" не может превышать {LimitLength} символов");
                return;
            }

            if (LoginEntry.Text.Length > LimitLength)
            {
                SetErrorText($"Длина поля \"Логин\" не может превышать {LimitLength} символов");
                return;
            }

            if (PasswordEntry.Text.Length > LimitLength)
            {
                SetErrorText($"Длина поля \"Пароль\" не может превышать {LimitLength} символов");
                return;
            }

            if (!_passwordPattern.IsMatch(PasswordEntry.Text))
            {
                SetErrorText("Пароль должен состоять как минимум из восьми символов, по крайней мере одной буквы и одной цифры");
                return;
            }

            // The confirmation entry has no blank check of its own; a blank one simply fails this
            // comparison.
            if (PasswordEntry.Text != PasswordConfirmEntry.Text)
            {
                SetErrorText("Значения в полях \"Пароль\" и \"Подтверждение пароля\" не совпадают");
                return;
            }

            UserAccount loginAccount = AppCMS.Db.UserAccounts.GetUserAccount(LoginEntry.Text);
            if (loginAccount != null)
            {
                SetErrorText("Пользователь с таким логином уже существует");
                return;
            }

            // One Id serves as the account Id and as both claims' UserId, which links them; each
            // claim gets its own Guid.
            Guid userId = Guid.NewGuid();
            var userAccount = new UserAccount
                                  {
                                      Id = userId,
                                      ClientId = _clientId,
                                      Name = NameEntry.Text,
                                      Login = LoginEntry.Text,
                                      Password = PasswordEntry.Text,
                                      UserClaims = new List<UserClaim>
                                                       {
                                                           new UserClaim
                                                               {
                                                               Id = Guid.NewGuid(),
                                                               UserId = userId,
                                                               Type = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system",
                                                               Value = SystemTypeCombobox.ActiveText
                                                               },
                                                           new UserClaim
                                                               {
                                                               Id = Guid.NewGuid(),
                                                               UserId = userId,
                                                               Type = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                                                               Value = RoleCombobox.ActiveText
                                                               }
                                                       }
                                  };

            // On failure the window stays open with an error, and Registered is not raised.
            if (!AddUserAccount(userAccount))
            {
                SetErrorText("Не удалось создать пользователя");
                return;
            }

            // Hidden before Registered runs and destroyed after it, so handlers still receive a
            // live sender.
            Hide();
            var registeredEventArgs = new RegisteredEventArgs(userAccount);
            Registered?.Invoke(this, registeredEventArgs);
            Destroy();
        }

        /// <summary>
        /// Turns any exception from the insert into a false result after logging it, so the click
        /// handler shows a message instead of propagating the exception.
        /// </summary>
        private bool AddUserAccount(UserAccount userAccount)
        {
            bool isSuccess = true;
            try
            {
                AppCMS.Db.UserAccounts.InsertUserAccount(userAccount);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.Error(ex);
            }

            return isSuccess;
        }

        /// <summary>
        /// Closes without inserting or raising Registered.
        /// </summary>
        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Empty or null text hides ErrorView; any other text shows it and replaces its contents.
        /// </summary>
        private void SetErrorText(string text)
        {
            ErrorView.Visible = !string.IsNullOrEmpty(text);
            ErrorView.Text = text;
        }
    }
}
