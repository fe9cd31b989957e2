/*
 * Edits an existing user account in a Gtk window. The constructor fills the name and login entries
 * and preselects the system and role comboboxes from the account's claims. Pressing Update runs
 * the checks in order, stops at the first failure and shows its message in ErrorView; the password
 * checks apply only while the change-password box is ticked. On success it builds a new
 * UserAccount with the same Id and ClientId, saves it through AppCMS.Db, raises Edited with it and
 * destroys the window. Editing any entry clears the shown error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DbLayer.DTO;
using Gtk;
using NLog;

namespace TorroRen.CMS
{
    public partial class EditorUserWindow : Window
    {
        /// <summary>
        /// Character limit for name, login and new password. It is checked after the blank checks,
        /// so a 101-character login gets the length message.
        /// </summary>
        private const int LimitLength = 100;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The account being edited. It supplies Id, ClientId and the existing claim ids, and
        /// nothing here modifies it.
        /// </summary>
        private readonly UserAccount _userAccount;
        /// <summary>
        /// Accepts only ASCII letters and digits, at least eight of them, with at least one letter
        /// and one digit. "abc12345" matches, "abcdefgh" fails for lack of a digit, and "abc_1234"
        /// fails on the underscore.
        /// </summary>
        private readonly Regex _passwordPattern = new Regex(@"^(?=.*[A-Za-z])(?=.*\d)[A-Za-z\d]{8,}$");
        private Alignment alignment;
        private VBox vbox;
        private Label NameLabel;
        private Entry NameEntry;
        private Label LoginLabel;
        private Entry LoginEntry;
        private Label SystemTypeLabel;
        private ComboBox SystemTypeCombobox;
        private Label RoleLabel;
        private ComboBox RoleCombobox;
        private CheckButton ChangePasswordCheckButton;
        private VBox ChangePasswordVBox;
        private Label OldPasswordLabel;
        private Entry OldPasswordEntry;
        private Label NewPasswordLabel;
        private Entry NewPasswordEntry;
        private Label PasswordConfirmLabel;
        private Entry PasswordConfirmEntry;
        private ErrorViewWidget ErrorView;
        private HButtonBox hbuttonbox;
        private Button UpdateButton;
        private Button CancelButton;

        public event EventHandler<EditedEventArgs> Edited;

        /// <summary>
        /// Null is rejected before any widget work.
        /// </summary>
        public EditorUserWindow(UserAccount userAccount)
            : base(WindowType.Toplevel)
        {
            if (userAccount == null)
            {
                throw new ArgumentNullException(nameof(userAccount));
            }

            _userAccount = userAccount;

            Build();

            NameEntry.Text = userAccount.Name;
            LoginEntry.Text = userAccount.Login;

            // Looks up the system and role claims by claim type. A missing claim yields an empty
            // string, which the combobox helper turns into the first item.
            var system = _userAccount.UserClaims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system");
            var role = _userAccount.UserClaims.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");

            string systemText = system?.Value ?? string.Empty;
            string roleText = role?.Value ?? string.Empty;

            BuildSystemCombobox(systemText);
            BuildRoleCombobox(roleText);

            // The red colour applies to every error message shown later.
            this.SetPosition(WindowPosition.CenterAlways);
            this.ErrorView.ForegroundColor = "red";
        }

        private void BuildSystemCombobox(string activeText)
        {
            var listStore = new ListStore(typeof(string));
            listStore.AppendValues("Desktop");
            
            this.SystemTypeCombobox.Model = listStore;
            this.SystemTypeCombobox.Active = GetComboboxActive(this.SystemTypeCombobox, activeText);
        }

        /// <summary>
        /// Lists the four roles in a fixed order; the text of the chosen row is what gets stored in
        /// the role claim.
        /// </summary>
        private void BuildRoleCombobox(string activeText)
        {
            var listStore = new ListStore(typeof(string));
            listStore.AppendValues("SuperAdmin");
            listStore.AppendValues("Admin");
            listStore.AppendValues("Operator");
            listStore.AppendValues("MusicEditor");

            this.RoleCombobox.Model = listStore;
            this.RoleCombobox.Active = GetComboboxActive(this.RoleCombobox, activeText);
        }

        /// <summary>
        /// Makes each row active in turn and compares its ActiveText with activeText, so the
        /// selection moves while it scans. Comparison is exact and case-sensitive. With no match it
        /// returns 0, so a stored role "Guest" or "admin" selects index 0, "SuperAdmin".
        /// </summary>
        private static int GetComboboxActive(ComboBox combobox, string activeText)
        {
            int itemsCount = combobox.Model.IterNChildren();
            for (int i = 0; i < itemsCount; ++i)
            {
                combobox.Active = i;
                if (combobox.ActiveText == activeText)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Each entry's Changed handler clears the error, so a stale message vanishes as soon as
        /// the user edits.
        /// </summary>
        private void OnNameEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnLoginEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnOldPasswordEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnNewPasswordEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        private void OnPasswordConfirmEntryChanged(object sender, EventArgs e)
        {
            SetErrorText(string.Empty);
        }

        /// <summary>
        /// Order of checks: blank name and login, their length limits, login uniqueness, then the
        /// password rules when requested. The account is built and saved only after all of them
        /// pass.
        /// </summary>
        private void OnUpdateButtonClicked(object sender, EventArgs e)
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

            // Uniqueness is checked only when the login changed; otherwise the lookup would find
            // the edited account itself and reject an unchanged login.
            if (_userAccount.Login != LoginEntry.Text)
            {
                UserAccount loginAccount = AppCMS.Db.UserAccounts.GetUserAccount(LoginEntry.Text);
                if (loginAccount != null)
                {
                    SetErrorText("Пользователь с таким логином уже существует");
                    return;
                }
            }

            // The confirmation entry has no blank check of its own, because a non-blank new
            // password must equal it anyway.
            if (ChangePasswordCheckButton.Active)
            {
                if (string.IsNullOrWhiteSpace(OldPasswordEntry.Text))
                {
                    SetErrorText("Поле \"Старый пароль\" не может быть пустым");
                    return;
                }

                if (string.IsNullOrWhiteSpace(NewPasswordEntry.Text))
                {
                    SetErrorText("Поле \"Новый пароль\" не может быть пустым");
                    return;
                }

                if (NewPasswordEntry.Text.Length > LimitLength)
                {
                    SetErrorText($"Длина поля \"Новый пароль\" не может превышать {LimitLength} символов");
                    return;
                }

                if (!_passwordPattern.IsMatch(NewPasswordEntry.Text))
                {
                    SetErrorText("Пароль должен состоять как минимум из восьми символов, по крайней мере одной буквы и одной цифры");
                    return;
                }

                if (NewPasswordEntry.Text != PasswordConfirmEntry.Text)
                {
                    SetErrorText("Значения в полях \"Новый пароль\" и \"Подтверждение пароля\" не совпадают");
                    return;
                }

                // Verifies the old password by looking the account up by Id and password, and
                // treats null as a wrong password. This check comes last, so the database is
                // queried only after the local checks pass.
                UserAccount oldPasswordAccount = AppCMS.Db.UserAccounts.GetUserAccount(_userAccount.Id, OldPasswordEntry.Text);
                if (oldPasswordAccount == null)
                {
                    SetErrorText("Введен неверный пароль");
                    return;
                }
            }
            
            var system = _userAccount.UserClaims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system");
            var role = _userAccount.UserClaims.FirstOrDefault(x => x.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");

            // Password comes from the new-password entry even when the box is unticked; the tick
            // state is passed separately to the update call.
            var userAccount = new UserAccount
                                  {
                                      Id = _userAccount.Id,
                                      ClientId = _userAccount.ClientId,
                                      Name = NameEntry.Text,
                                      Login = LoginEntry.Text,
                                      Password = NewPasswordEntry.Text,
                                      UserClaims = new List<UserClaim>
                                                       {
                                                           new UserClaim
                                                               {
                                                               // Reuses the existing claim's Id so the update
                                                               // refers to the same claim; a missing claim gets a
                                                               // fresh Guid.
                                                               Id = system?.Id ?? Guid.NewGuid(),
                                                               UserId = _userAccount.Id,
                                                               Type = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/system",
                                                               Value = SystemTypeCombobox.ActiveText
                                                               },
                                                           new UserClaim
                                                               {
                                                               Id = role?.Id ?? Guid.NewGuid(),
                                                               UserId = _userAccount.Id,
                                                               Type = "http://schemas.microsoft.com/ws/2008/06/identity/claims/role",
                                                               Value = RoleCombobox.ActiveText
                                                               }
                                                       }
                                  };

            // A failed update leaves the window open with its message, so the user can retry.
            if (!UpdateUserAccount(userAccount))
            {
                SetErrorText("Не удалось обновить пользователя");
                return;
            }

            // The window is hidden before Edited runs and destroyed after it, so handlers still
            // get a live sender while the form is already off screen.
            Hide();
            var editedEventArgs = new EditedEventArgs(userAccount);
            Edited?.Invoke(this, editedEventArgs);
            Destroy();
        }

        /// <summary>
        /// Returns false instead of throwing: any exception from the database call is logged and
        /// swallowed. The second argument is the change-password tick state.
        /// </summary>
        private bool UpdateUserAccount(UserAccount userAccount)
        {
            bool isSuccess = true;
            try
            {
                AppCMS.Db.UserAccounts.UpdateUserAccount(userAccount, ChangePasswordCheckButton.Active);
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.Error(ex);
            }
            
            return isSuccess;
        }

        /// <summary>
        /// Empty or null text hides ErrorView; any other text shows it and replaces its contents.
        /// </summary>
        private void SetErrorText(string text)
        {
            ErrorView.Visible = !string.IsNullOrEmpty(text);
            ErrorView.Text = text;
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Shows the password entries only while the box is ticked. Hidden entries keep their text,
        /// but validation skips them.
        /// </summary>
        private void OnChangePasswordCheckButtonToggled(object sender, EventArgs e)
        {
            ChangePasswordVBox.Visible = ChangePasswordCheckButton.Active;
        }
    }
}
