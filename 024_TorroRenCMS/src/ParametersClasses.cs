/*
 * Dialog classes that gather user input for mail text, report settings and new players, each
 * exposing the entered values through properties or a model object. Most of the logic is in
 * AddPlayerDialog: each change handler validates one field, colours the widget, writes any parsed
 * value into the AddPlayerDialogModel it was given, and then calls CheckCanComplete to enable or
 * disable OK. The playlist and group combo boxes are filled from AppCMS data when the dialog is
 * built. The caller reads the model back after the dialog closes.
 */
namespace TorroRen.CMS
{
	using System;
	using DbLayer;
	using Gtk;
	using DbLayer.DTO;
	using QSWidgetLib;
	using System.Collections.Generic;
	using Gdk;
	using System.Linq;
	using DbLayer.Interface;

	public partial class SendMailSimpleEditor : Dialog
	{
		private ScrolledWindow GtkScrolledWindow;
		private TextView emailTextView;
		private Button buttonCancel;
		private Button buttonOk;

		/// <summary>
		/// Set only when OK is clicked, so it stays null if the dialog is cancelled.
		/// </summary>
		public string MessageBody { get; private set; }

		public SendMailSimpleEditor ()
		{
			this.Build ();
		}

		public SendMailSimpleEditor(string text)
			: this ()
		{
			// Runs after the parameterless constructor has called Build, so the text view already
			// exists.
			emailTextView.Buffer.Text = text;
		}

		protected void OnButtonOkClicked (object sender, EventArgs e)
		{
			MessageBody = emailTextView.Buffer.Text;
		}
	}

	public partial class ProgressDialog : Dialog
	{
		private ProgressBar progressbar1;
		private ScrolledWindow GtkScrolledWindow;
		private TextView textview1;
		private Button buttonCancel;
		private Button buttonOk;

		public void StartPulse(int timeout = 500)
		{
		}

		public void ShowMessage(string message)
		{
		}

		public void SetProgress(int lower, int upper, double fraction)
		{
		}

		public void StepProgress()
		{
		}

		public void StopPulse()
		{
		}

		public ProgressDialog() : base()
		{
			Build ();
		}
	}

	public partial class ReportSettingsDialog : Dialog
	{
		private Table table1;
		private DatePicker agreementDatePicker;
		private Entry agreementNumEntry;
		private Label label3;
		private Label label4;
		private Label label5;
		private SpinButton rewardCountSpin;
		private SelectPeriod reportPeriodPicker;
		private HBox hbox5;
		private CheckButton cbVoisKim;
		private CheckButton cbRao;
		private Button buttonCancel;
		private Button buttonOk;

		public string AgreementNum {
			get { return this.agreementNumEntry.Text; }
			set { this.agreementNumEntry.Text = value; }
		}

		public DateTime AgreementDate {
			get { return this.agreementDatePicker.Date; }
			set { this.agreementDatePicker.Date = value; }
		}

		public Double RewardSum {
			get { return this.rewardCountSpin.Value; }
			set { this.rewardCountSpin.Value = value; }
		}

		public DateTime ReportFrom {
			get { return this.reportPeriodPicker.DateBegin; }
			set { this.reportPeriodPicker.DateBegin = value; }
		}

		public DateTime ReportTo {
			get { return this.reportPeriodPicker.DateEnd; }
			set { this.reportPeriodPicker.DateEnd = value; }
		}

		public bool VoisKimReport {
			get { return this.cbVoisKim.Active; }
			set { this.cbVoisKim.Active = value; }
		}

		public bool RaoReport {
			get { return this.cbRao.Active; }
			set { this.cbRao.Active = value; }
		}

		public ReportSettingsDialog () : base()
		{
			this.Build ();

			// The default report period is the whole previous calendar month. In March, begin is
			// the first of March moved back one month, which is February 1, and end is March 1
			// minus one day, the last day of February. In January the month step also rolls the
			// year back, giving December 1 to December 31.
			var currMonth = DateTime.Now.Month;
			var currYear = DateTime.Now.Year;
			DateTime begin = new DateTime (currYear, currMonth, 1).AddMonths (-1);
			DateTime end = begin.AddMonths (1).AddDays (-1);
			this.reportPeriodPicker.DateBegin = begin;
			this.reportPeriodPicker.DateEnd = end;
		}
	}

	public partial class AddPlayerDialog : Dialog
	{
		private const string DefaultTimeFrom = "10:00";
		private const string DefaultTimeTo = "22:00";

		/// <summary>
		/// One flag per input; CheckCanComplete combines them to decide whether OK is enabled.
		/// </summary>
		private bool _isNameValid;
		private bool _isAddressValid;
		private bool _isPlaylistSelected;
		private bool _isTimeFromValid;
		private bool _isTimeToValid;
		private bool _isGroupSelected;

		private readonly AddPlayerDialogModel _model;

		/// <summary>
		/// Holds the bundles in the same order as the playlist rows, so OnPlaylistComboBoxChanged
		/// can match typed text to a bundle by name.
		/// </summary>
		private readonly List<BundleTreeNode> _bundles = new List<BundleTreeNode>();

		private ListStore _playlistList;

		private VBox vbox2;
		private Table PropertiesTable;
		private Entry AddressEntry;
		private Label AddressLabel;
		private ComboBox groupComboBox;
		private Label groupLabel;
		private Entry NameEntry;
		private Label NameLabel;
		private ComboBoxEntry PlaylistComboBoxEntry;
		private Label PlaylistSelectLabel;
		private Table timeTable;
		private Label label3;
		private Label label4;
		private Entry TimeFromEntry;
		private Entry TimeToEntry;
		private Button buttonCancel;
		private Button buttonOk;

		public AddPlayerDialog(AddPlayerDialogModel model)
		{
			// Build must run before the combo boxes and entries below are touched. The OK button
			// starts disabled because the name and address flags are still false.
			this.Build();
			this._model = model;

			FillPlaylistsComboBox();

			this.CheckCanComplete();

			if (this._model.CanSelectGroup)
				FillGroupComboBox();
			else
			{
				this.groupLabel.Visible = false;
				this.groupComboBox.Visible = false;
			}
			// The model and the entries get the same default window, so a playlist picked without
			// editing the times already passes the From < To check.
			_model.TimeFrom = TimeSpan.Parse(DefaultTimeFrom);
			_model.TimeTo = TimeSpan.Parse(DefaultTimeTo);
			TimeFromEntry.Text = DefaultTimeFrom;
			TimeToEntry.Text = DefaultTimeTo;
		}

		private static void SetWidgetValidity(Widget ent, bool isValid)
		{
			// Valid widgets get a white base and invalid ones a light red tint. Each Gdk.Color
			// component is in the 0–255 range.
			ent.ModifyBase(StateType.Normal, isValid ? new Gdk.Color(255, 255, 255) : new Gdk.Color(255, 144, 117));
		}

		private void FillPlaylistsComboBox()
		{
			this.PlaylistComboBoxEntry.Clear();

			var cell0 = new CellRendererText();
			this.PlaylistComboBoxEntry.PackStart(cell0, true);
			this.PlaylistComboBoxEntry.SetCellDataFunc(cell0, this.RenderBundle);
			// The columns are display name, duration and bundle ID. The first row, with
			// Guid.Empty, stands for "no playlist".
			this._playlistList = new ListStore(typeof(string), typeof(TimeSpan), typeof(Guid));
			this._playlistList.AppendValues("(не задан)", TimeSpan.Zero, Guid.Empty);

			// Sorts by lower-cased name, so "alpha" and "Beta" are ordered regardless of case.
			foreach (var bundle in AppCMS.Bm.Bundles.OrderBy(bundle => bundle.Name.ToLowerInvariant()))
			{
				this._bundles.Add(bundle);
				this._playlistList.AppendValues(bundle.Name, bundle.Duration, bundle.BundleID);
			}

			this.PlaylistComboBoxEntry.Model = this._playlistList;
			this.PlaylistComboBoxEntry.Active = 0;

			// Completion matches any case-insensitive substring of a name, so typing "mix" offers
			// "Night MIX". It uses the same renderer as the dropdown.
			var completion = new EntryCompletion
				             {
					             Model = this._playlistList,
					             TextColumn = 0,
					             MatchFunc = delegate(EntryCompletion comp, string key, TreeIter iter)
										 { var item = (string)comp.Model.GetValue(iter, 0); return item != null && item.ToLowerInvariant().Contains(key.ToLowerInvariant()); }
				             };

			var cell1 = new CellRendererText();
			completion.Clear();
			completion.PackStart(cell1, false);
			completion.SetCellDataFunc(cell1, this.RenderBundle);
			this.PlaylistComboBoxEntry.Entry.Completion = completion;
		}

		private void RenderBundle(CellLayout layout, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			var cell0 = cell as CellRendererText;
			var bundleID = (Guid)model.GetValue(iter, 2);
			var bundleName = (string)model.GetValue(iter, 0);
			var bundleDuration = (TimeSpan)model.GetValue(iter, 1);
			cell0.Text = bundleName;

			// Real bundles show their duration as total hours and minutes. A bundle of 1 h 5 min
			// renders as "Name (01:05)", and one of 26 h 30 min as "Name (26:30)" because
			// TotalHours is not capped at 24.
			if(bundleID != Guid.Empty)
				cell0.Text = string.Format("{0} ({1:d2}:{2:d2})", bundleName, (int)bundleDuration.TotalHours, bundleDuration.Minutes);
			else
				cell0.Text = bundleName;
		}

		private void FillGroupComboBox()
		{
			this.groupComboBox.Clear();

			var cell = new CellRendererText();

			this.groupComboBox.PackStart(cell, true);
			this.groupComboBox.SetCellDataFunc(cell, (layout, crenderer, model, iter) =>
				{
					var groupNode = model.GetValue(iter, 0);
					var textCell = crenderer as CellRendererText;
					var node = groupNode as PointTreeNode;

					if (node != null)
						textCell.Text = node.Name;
				});

			// Only top-level layers under the Guid.Empty root are offered, sorted
			// case-insensitively.
			var groups = AppCMS.Db.PointsTree.GetLayers(Guid.Empty)
					.Select(item => new PointTreeNode(item.point, null, item.name))
					.OrderBy(node => node.Name.ToLowerInvariant())
					.ToList();

			var groupsListStore = new ListStore(typeof(PointTreeNode));

			groups.ForEach(group => groupsListStore.AppendValues(group));

			this.groupComboBox.Model = groupsListStore;
			// Preselects the group already set in the model, if it is found in the list.
			this.groupComboBox.SetActiveIter(GetIterByPointId(groupsListStore, this._model.SelectedGroupID));
		}

		private TreeIter GetIterByPointId(ListStore listStore, Guid idToSelect)
		{
			// Returns TreeIter.Zero when no ID is given, when the list is empty, or when no row's
			// PointId matches.
			if (idToSelect == Guid.Empty)
				return TreeIter.Zero;

			TreeIter iter;
			if (!listStore.GetIterFirst(out iter))
				return TreeIter.Zero;

			do
			{
				var ptn = listStore.GetValue(iter, 0) as PointTreeNode;
				if (ptn != null && ptn.PointId == idToSelect)
					return iter;
			} while (listStore.IterNext(ref iter));

			return TreeIter.Zero;
		}

		protected void OnNameEntryTextChanged(object sender, EventArgs e)
		{
			var name = this.NameEntry.Text;
			this._isNameValid = !string.IsNullOrWhiteSpace(name);

			SetWidgetValidity(this.NameEntry, this._isNameValid);

			this.CheckCanComplete();
		}

		protected void OnAddressEntryTextChanged(object sender, EventArgs e)
		{
			var address = this.AddressEntry.Text;
			this._isAddressValid = !string.IsNullOrWhiteSpace(address);

			SetWidgetValidity(this.AddressEntry, this._isAddressValid);

			this.CheckCanComplete();
		}

		protected void OnPlaylistComboBoxChanged(object sender, EventArgs e)
		{
			TreeIter iter;
			// There is no active row when the user typed into the entry instead of picking from
			// the list. The typed text then has to equal a bundle name exactly, case included.
			if (!this.PlaylistComboBoxEntry.GetActiveIter(out iter))
			{
				var input = this.PlaylistComboBoxEntry.Entry.Text;
				var bundle = this._bundles.FirstOrDefault(item => item.Name == input);
				this._isPlaylistSelected = bundle != null;
				this._model.PlaylistId = bundle != null ? bundle.BundleID : Guid.Empty;
				this._model.PlaylistName = bundle != null ? bundle.Name : null;
			}
			else
			{
				var bundleId = (Guid)this._playlistList.GetValue(iter, 2);
				// Picking the "(не задан)" placeholder row counts as no playlist and hides the
				// time fields.
				this._isPlaylistSelected = bundleId != Guid.Empty;
				this._model.PlaylistId = bundleId;
				this._model.PlaylistName = (string)this._playlistList.GetValue(iter, 0);
			}
			this.timeTable.Visible = this._isPlaylistSelected;
			this.CheckCanComplete();
		}

		protected void OnTimeFromEntryTextChanged(object sender, EventArgs e)
		{
			TimeSpan parsedTime;
			var timeCorrect = this.TryParseTime(this.TimeFromEntry.Text, out parsedTime);
			// The model keeps its last valid time when the text does not parse, but the invalid
			// flag still keeps OK disabled.
			if (timeCorrect)
			{
				this._model.TimeFrom = parsedTime;
			}
			this._isTimeFromValid = timeCorrect;

			SetWidgetValidity(this.TimeFromEntry, this._isTimeFromValid);

			this.CheckCanComplete();
		}

		protected void OnTimeToEntryTextChanged(object sender, EventArgs e)
		{
			TimeSpan parsedTime;
			var timeCorrect = this.TryParseTime(this.TimeToEntry.Text, out parsedTime);
			if (timeCorrect)
			{
				this._model.TimeTo = parsedTime;
			}
			this._isTimeToValid = timeCorrect;

			SetWidgetValidity(this.TimeToEntry, this._isTimeToValid);

			this.CheckCanComplete();
		}

		protected void OnCancelButtonClicked(object sender, EventArgs e)
		{
			this.Destroy();
		}

		protected void OnOkButtonClicked(object sender, EventArgs e)
		{
			this._model.Name = this.NameEntry.Text;
			this._model.Address = this.AddressEntry.Text;

			TreeIter titer;
			this.groupComboBox.GetActiveIter(out titer);
			var item = this.groupComboBox.Model.GetValue(titer, 0);
			var pointTreeNode = item as PointTreeNode;

			if (this._model.CanSelectGroup && this._model.SelectedGroupID != Guid.Empty)
				this._model.SelectedGroupID = pointTreeNode.PointId;

			if (this._isPlaylistSelected)
			{
				// OK can only be clicked after both texts passed TryParseTime, so Parse here sees
				// text that has already been validated.
				this._model.TimeFrom = TimeSpan.Parse(this.TimeFromEntry.Text);
				this._model.TimeTo = TimeSpan.Parse(this.TimeToEntry.Text);
			}

			this.Destroy();
		}

		protected void OnGroupComboBoxChanged(object sender, EventArgs e)
		{
			this._isGroupSelected = true;

			TreeIter titer;
			if (this.groupComboBox.GetActiveIter(out titer))
			{
				var item = this.groupComboBox.Model.GetValue(titer, 0);
				var pointTreeNode = item as PointTreeNode;
				this._model.SelectedGroupID = pointTreeNode.PointId;
			}

			this.CheckCanComplete();
		}

		private bool TryParseTime(string input, out TimeSpan time)
		{
			time = TimeSpan.Zero;
			// Requiring a colon rejects a bare number, which TimeSpan.TryParse would read as days,
			// such as "10" meaning ten days. A leading minus is also rejected. Text with a day
			// part, such as "1.10:00", still passes.
			return input.Contains(":") && !input.StartsWith("-") && TimeSpan.TryParse(input, out time);
		}

		private void CheckCanComplete()
		{
			// OK needs a non-blank name and address. If a playlist is chosen, both times must be
			// valid and From must be strictly earlier than To: 10:00–22:00 passes, but 22:00–10:00
			// or 10:00–10:00 does not. When groups are selectable, a group must also have been
			// chosen.
			this.buttonOk.Sensitive = this._isNameValid && this._isAddressValid &&
				(!this._isPlaylistSelected ||
				 (this._isTimeFromValid && this._isTimeToValid && this._model.TimeFrom < this._model.TimeTo)) &&
				(!this._model.CanSelectGroup || this._isGroupSelected);
		}
	}

	public sealed class AddPlayerDialogModel
	{
		public string Name { get; set; }

		public string Address { get; set; }

		/// <summary>
		/// Guid.Empty means that no playlist was chosen.
		/// </summary>
		public Guid PlaylistId { get; set; }

		public string PlaylistName { get; set; }

		public TimeSpan TimeFrom { get; set; }

		public TimeSpan TimeTo { get; set; }

		/// <summary>
		/// Set by the caller. When false, the dialog hides the group selector and does not require
		/// a group.
		/// </summary>
		public bool CanSelectGroup { get; set; }

		public Guid SelectedGroupID { get; set; }
	}
}
