/*
 * Collects a client, a group name and a list of players, and on OK writes them into the caller's
 * AddPointDialogModel. The client is either picked from the combo's list of existing clients or
 * typed in as a new name, which also needs an email and password. Each entry's change handler
 * updates a validity flag, tints its widget and calls CheckCanComplete, which alone decides
 * whether OK is enabled. Accepted players are kept in two places, the _players list and the
 * ListStore behind the tree view, and the add and remove handlers change both together. The
 * constructor must call Build before any method that touches widgets.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Playlist.Data;
using Hyena;
using System.IO;

namespace TorroRen.CMS
{
	public partial class AddClientWizardDialog : Dialog
	{
		/// <summary>
		/// Alphabet used both to generate and to check passwords: 62 letters and digits, so any
		/// other character makes ValidatePassword fail.
		/// </summary>
		private const string ValidPasswordChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		/// <summary>
		/// Also the length of the generated default password, so the default always passes
		/// ValidatePassword.
		/// </summary>
		private const int MIN_PASSWORD_LENGTH = 8;

		/// <summary>
		/// Players accepted so far, in the same order as the rows of _playersListStore; copied into
		/// the model on OK.
		/// </summary>
		private readonly List<AddPlayerDialogModel> _players = new List<AddPlayerDialogModel>();
		private ListStore _playersListStore;
		private readonly CellRendererPixbuf _iconcell = new CellRendererPixbuf ();

		private AddPointDialogModel _model;

		/// <summary>
		/// All flags start false, so CheckCanComplete keeps OK off until each required handler has
		/// seen valid input.
		/// </summary>
		private bool _isGroupValid;
		private bool _isClientValid;
		private bool _isClientSelected;
		private bool _isEmailValid;
		private bool _isPasswordValid;

		private UIManager UIManager;
		private Gtk.Action addPlayerAction;
		private Gtk.Action removePlayerAction;
		private Gtk.Action cmsCreateNewPlayerAction;
		private Gtk.Action cmsRemoveAction;
		private VBox vbox2;
		private Frame frameClientData;
		private Alignment GtkAlignment2;
		private Table ClientPropsTable;
		private ComboBoxEntry ClientComboBoxEntry;
		private Label ClientLabel;
		private Entry EmailEntry;
		private Label EmailLabel;
		private Entry groupEntry;
		private Label GroupLabel;
		private Entry PasswordEntry;
		private Label PasswordLabel;
		private Label GtkLabel3;
		private Frame frame1;
		private Alignment GtkAlignment3;
		private VBox vbox3;
		private Toolbar toolbar1;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView playersTreeView;
		private Label GtkLabel4;
		private Button buttonCancel;
		private Button buttonOk;

		/// <summary>
		/// The caller keeps this model and reads the results from it after the dialog closes.
		/// </summary>
		public AddClientWizardDialog (AddPointDialogModel model)
		{
			// Creates every widget field; anything below that touches a widget would see null
			// without it.
			this.Build ();

			_model = model;

			FillClientComboBox ();

			// The default is already eight allowed characters, so the user can accept it
			// unchanged.
			PasswordEntry.Text = GeneratePassword (MIN_PASSWORD_LENGTH);

			InitTreeView ();
			// A single column holding whole AddPlayerDialogModel objects; RenderText reads column
			// 0 and projects each field for display.
			_playersListStore = new ListStore (typeof(AddPlayerDialogModel));
			playersTreeView.Model = _playersListStore;
		}

		private static void SetWidgetValidity(Widget ent, bool isValid)
		{
			// Valid input gets a white background and invalid input a salmon red one, on the
			// widget's normal state only.
			ent.ModifyBase (StateType.Normal, isValid ? new Gdk.Color (255, 255, 255) : new Gdk.Color (255, 144, 117));
		}

		private static string GeneratePassword(int length)
		{
			var builder = new StringBuilder (length);

			using (var rng = RandomNumberGenerator.Create ()) {
				var buffer = new byte[4];
				for (int i = 0; i < length; i++) {
					rng.GetBytes (buffer);
					// Four random bytes become an unsigned int, and the remainder by 62 picks the
					// character; for example 125 % 62 = 1 selects 'b'.
					var randomIndex = (int)(BitConverter.ToUInt32 (buffer, 0) % (uint)ValidPasswordChars.Length);
					builder.Append (ValidPasswordChars [randomIndex]);
				}
			}

			return builder.ToString ();
		}

		protected void OnGroupEntryChanged (object sender, EventArgs e)
		{
			// Whitespace only counts as empty.
			_isGroupValid = !string.IsNullOrWhiteSpace (groupEntry.Text);
			SetWidgetValidity (groupEntry, _isGroupValid);
			CheckCanComplete ();
		}

		protected void OnEmailEntryChanged (object sender, EventArgs e)
		{
			// Only requires non-blank text containing '@', so "a@" is accepted.
			_isEmailValid = !string.IsNullOrWhiteSpace (EmailEntry.Text) && EmailEntry.Text.Contains ('@');

			SetWidgetValidity (EmailEntry, _isEmailValid);
			CheckCanComplete ();
		}

		protected void OnPasswordEntryChanged (object sender, EventArgs e)
		{
			_isPasswordValid = ValidatePassword(PasswordEntry.Text);
			SetWidgetValidity (PasswordEntry, _isPasswordValid);
			CheckCanComplete ();
		}

		protected void OnClientComboBoxEntryChanged (object sender, EventArgs e)
		{
			TreeIter iter;
			// GetActiveIter succeeds only when a row from the list is chosen, not when the user
			// types free text.
			if (ClientComboBoxEntry.GetActiveIter (out iter)) {
				_isClientValid = true;
				_isClientSelected = true;
				// An existing client already has credentials, so email and password are hidden and
				// not required.
				SetEmailAndPassVisibility (false);
			} else {
				_isClientSelected = false;
				// Typed text means a new client: the name must be non-blank, and email and
				// password are shown because CheckCanComplete will require them.
				_isClientValid = ClientComboBoxEntry.Entry != null && !string.IsNullOrWhiteSpace (ClientComboBoxEntry.Entry.Text);
				SetEmailAndPassVisibility (true);
			}

			SetWidgetValidity (ClientComboBoxEntry, _isClientValid);
			CheckCanComplete ();
		}

		protected void OnCancelButtonClicked (object sender, EventArgs e)
		{
			Destroy ();
		}

		protected void OnOkButtonClicked (object sender, EventArgs e)
		{
			TreeIter iter;
			// An existing client is identified by id alone; Guid.Empty tells the caller to create
			// a new client from Name, Email and Password.
			if (ClientComboBoxEntry.GetActiveIter (out iter)) {
				// Column 1 of the combo's store holds the ClientID.
				var clientId = (Guid)ClientComboBoxEntry.Model.GetValue (iter, 1);
				_model.ClientId = clientId;
			} else {
				_model.ClientId = Guid.Empty;
				_model.Name = ClientComboBoxEntry.Entry.Text;
				_model.Email = EmailEntry.Text;
				_model.Password = PasswordEntry.Text;
			}

			// ToList copies the players, so the model does not share the dialog's list.
			_model.Players = _players.ToList ();
			_model.PointName = groupEntry.Text;

			Destroy ();
		}

		/// <summary>
		/// Uses the chosen client's id when one is selected; otherwise passes the typed name to
		/// create the client together with the point. Only ArgumentOutOfRangeException is turned
		/// into a reported error, and any other exception propagates unchanged.
		/// </summary>
		private void AddGroupAndPlayers ()
		{
			TreeIter iter;
			if (ClientComboBoxEntry.GetActiveIter (out iter)) {
				var clientId = (Guid)ClientComboBoxEntry.Model.GetValue (iter, 1);

				try {
					AddPointWizard.AddPoint (clientId, groupEntry.Text, _players);
				} catch(ArgumentOutOfRangeException) {
					//попытка создания узла с пустым ид
					AppCMS.ReportError(new Exception("Попытка создания узла с пустым ид. Пожалуйста, свяжитесь с разработчиками"), true);
				} 
				catch (Exception) {
					throw;
				}
			} else {
				AddPointWizard.CreateClientAndAddPoint (ClientComboBoxEntry.Entry.Text, groupEntry.Text, _players);
			}
		}

		private void SetEmailAndPassVisibility(bool visible)
		{
			EmailEntry.Visible = visible;
			EmailLabel.Visible = visible;
			PasswordEntry.Visible = visible;
			PasswordLabel.Visible = visible;
		}

		/// <summary>
		/// Adds one timesheet item built from the bundle named by the player's PlaylistId. It runs
		/// from today until three months ahead, every weekday, within the daily window
		/// TimeFrom–TimeTo in seconds (08:30 gives 30600). The item is then saved with SaveData.
		/// </summary>
		private void AddPlaylistToPlayer (Guid playerId, AddPlayerDialogModel playerData)
		{
			var playlist = new PlaylistExtManager(playerId);
			var taskConv = AppCMS.Bm.GetBundleByID (playerData.PlaylistId);
			playlist.Add (new TimesheetItem {
				PlaylistID = Guid.NewGuid(),
				PlayerID = playerId,
				Name = taskConv.Name,
				BundleID = taskConv.BundleID,
				Duration = taskConv.Duration,
				Start = DateTimeUtil.ToTimeT(DateTime.Today),
				End = DateTimeUtil.ToTimeT(DateTime.Today.AddMonths(3)),
				StartTimeS = (int) playerData.TimeFrom.TotalSeconds,
				EndTimeS = (int) playerData.TimeTo.TotalSeconds,
				Shuffle = taskConv.Shuffle,
				Percent = 50,
				Video = taskConv.Video,
				WeekDays = DbLayer.DTO.DaysOfTheWeek.All,
				Reels = new List<TimesheetReelItem>()
			});
			playlist.SaveData ();
		}

		private void RenderClientCombobox()
		{
			ClientComboBoxEntry.PackStart (_iconcell, false);
			ClientComboBoxEntry.AddAttribute (_iconcell, "pixbuf", 2);

			// The text cell shows column 0, the client's display name.
			var renderer = new CellRendererText ();
			ClientComboBoxEntry.PackStart (renderer, false);
			ClientComboBoxEntry.AddAttribute (renderer, "text", 0);
		}

		private void FillClientComboBox()
		{
			// Clears the renderers already packed, so RenderClientCombobox does not add them twice
			// when this runs again.
			ClientComboBoxEntry.Clear ();

			RenderClientCombobox ();

			// Column 0 is the display name and column 1 the ClientID; the OK handler and the icon
			// function read column 1.
			var store = new ListStore (typeof(string), typeof(Guid));

			// Sorted case-insensitively, so "alpha" and "Beta" come out in alphabetical order.
			AppCMS.Cm.Clients.OrderBy(client => client.DisplayName.ToLowerInvariant())
				.ToList().ForEach(cl => store.AppendValues(cl.DisplayName, cl.ClientID));

			ClientComboBoxEntry.Model = store;
			// Chooses the icon each time a row is drawn by looking the client up by id: the active
			// icon when it has at least one player.
			ClientComboBoxEntry.SetCellDataFunc(_iconcell, (cellLayout, cell, treeModel, iter) => {
				var clientId = (Guid)treeModel.GetValue(iter, 1);
				var client = AppCMS.Cm.GetClientByID(clientId);
				var icon = cell as CellRendererPixbuf;
				
				if (icon != null)
				{
					var clientPlayersCount = client.PlayersCount;
					icon.StockId = clientPlayersCount > 0 ? "cms-user-active" : "cms-user-notactive";
				}
			});
		}

		private void InitTreeView()
		{
			// Single selection, so the remove action always deletes exactly one row.
			playersTreeView.Selection.Mode = SelectionMode.Single;

			AppendReadonlyTextColumn(playersTreeView, "Название", node => node.Name);
			AppendReadonlyTextColumn(playersTreeView, "Адрес", node => node.Address);
			AppendReadonlyTextColumn(playersTreeView, "Плейлист", node => node.PlaylistName);
			// Formats times as hours and minutes; 8.5 hours is shown as "08:30".
			AppendReadonlyTextColumn(playersTreeView, "Начало", node => node.TimeFrom.ToString(@"hh\:mm"));
			AppendReadonlyTextColumn(playersTreeView, "Конец", node => node.TimeTo.ToString(@"hh\:mm"));
		}

		private void AppendReadonlyTextColumn(TreeView treeView, string title, Func<AddPlayerDialogModel, string> renderPath)
		{
			var column = new TreeViewColumn { Title = title };
			var renderer = new CellRendererText { Editable = false };
			column.PackStart(renderer, true);
			// Each column reads the same stored object and differs only in the projection that
			// renderPath applies to it.
			column.SetCellDataFunc(renderer, (col, cel, model, iter) => RenderText(col, cel, model, iter, renderPath));
			treeView.AppendColumn(column);
		}

		private static void RenderText(TreeViewColumn treeColumn, CellRenderer cell, TreeModel treeModel, TreeIter iter, Func<AddPlayerDialogModel, string> renderPath)
		{
			var val = treeModel.GetValue(iter, 0);
			var text = cell as CellRendererText;
			var node = val as AddPlayerDialogModel;

			// Leaves the cell untouched for rows with no player object or a renderer of another
			// type.
			if(node != null && text != null)
				text.Text = renderPath(node);
		}

		private static bool ValidatePassword(string password)
		{
			// At least eight characters, all from the alphabet: "abc12345" passes, while
			// "abc-1234" fails because of the dash.
			if(password.Length >= MIN_PASSWORD_LENGTH)
				return password.All(c => ValidPasswordChars.Contains(c));
			
			return false;
		}

		private void CheckCanComplete()
		{
			// && binds tighter than ||: a selected client needs only a valid group, while a new
			// client also needs a valid email and password.
			buttonOk.Sensitive = _isGroupValid && _isClientValid 
									&& (_isClientSelected || _isEmailValid && _isPasswordValid);
		}

		protected void OnAddPlayerActionActivated (object sender, EventArgs e)
		{
			// CanSelectGroup is off because the group is the one this wizard is creating;
			// AddPlayerDialog fills the model.
			var model = new AddPlayerDialogModel {
				CanSelectGroup = false
			};

			var dlg = new AddPlayerDialog (model);
			// The player is kept only if the sub-dialog returns Ok; any other response discards
			// it.
			if ((ResponseType)dlg.Run () == ResponseType.Ok) {
				_players.Add (model);
				_playersListStore.AppendValues(model);
			}	        
		}

		protected void OnRemovePlayerActionActivated (object sender, EventArgs e)
		{
			TreeIter iter;
			if (playersTreeView.Selection.GetSelected (out iter)) {
				// Reads the player before Remove, which moves the iterator on to the next row.
				var player = _playersListStore.GetValue(iter, 0) as AddPlayerDialogModel;
				_playersListStore.Remove (ref iter);
				_players.Remove(player);
			}
		}
	}

	/// <summary>
	/// Data handed back by the wizard; Guid.Empty in ClientId means a new client described by Name,
	/// Email and Password.
	/// </summary>
	public sealed class AddPointDialogModel
	{
		public Guid ClientId { get; set; }
		public string Email { get; set; }
		public string Name { get; set; }
		public string Password { get; set; }
		public string PointName { get; set; }
		public Guid HomeGroupId { get; set; }
		public IEnumerable<AddPlayerDialogModel> Players { get; set; }
	}
}
