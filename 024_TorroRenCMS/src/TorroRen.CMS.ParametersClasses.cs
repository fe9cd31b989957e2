/*
 * Lays out four modal dialogs that follow one pattern. Each Build packs its controls into the
 * dialog's content box and puts Cancel and OK in the action area with the Gtk response codes -6
 * and -5. It then calls ShowAll on the content, sets a default size, shows the window, and only
 * then connects the handlers it needs. Field grids use Gtk.Table cells given by their attach
 * numbers, with Fill-only label columns and Fill-and-Expand input columns. SendMailSimpleEditor
 * and AddPlayerDialog connect handlers here; ProgressDialog and ReportSettingsDialog connect none.
 */
namespace TorroRen.CMS
{
	public partial class SendMailSimpleEditor
	{
		/// <summary>
		/// Text of the message, Cancel and OK.
		/// </summary>
		protected virtual void Build()
		{
			// As in every Build in this file, Stetic.Gui.Initialize is called before any window
			// property is set or any widget is made.
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.SendMailSimpleEditor";
			this.Title = global::Mono.Unix.Catalog.GetString("Письмо");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			// Modal keeps input away from the application's other windows while the dialog is
			// open.
			this.Modal = true;
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = ((uint)(2));
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			// ShadowType 1 is ShadowType.In, the sunken frame that the other dialogs name
			// directly.
			this.GtkScrolledWindow.ShadowType = ((global::Gtk.ShadowType)(1));
			this.emailTextView = new global::Gtk.TextView();
			this.emailTextView.Name = "emailTextView";
			// The text view is the scrolled window's child and the only packed content, so it
			// takes the whole area above the buttons.
			this.emailTextView.CanFocus = true;
			this.GtkScrolledWindow.Add(this.emailTextView);
			w1.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)w1[this.GtkScrolledWindow];
			w2.Position = 0;
			// The action area has the same form in all four dialogs: buttons packed at the end, 10
			// pixels apart, inside a 5-pixel border.
			global::Gtk.HButtonBox wa = this.ActionArea;
			wa.Name = "dialog1_ActionArea";
			wa.Spacing = 10;
			wa.BorderWidth = ((uint)(5));
			wa.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			// AddActionWidget with -6 makes a Cancel click end Run with that code; no Clicked
			// handler is attached to Cancel here.
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			this.AddActionWidget(this.buttonOk, -5);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			// The default size is 400 by 300 pixels, and the text view grows with the window.
			this.DefaultWidth = 400;
			this.DefaultHeight = 300;
			this.Show();
			// Only OK gets a Clicked handler, connected after Show; it runs alongside the -5
			// response the click already produces.
			this.buttonOk.Clicked += new global::System.EventHandler(this.OnButtonOkClicked);
		}
	}

	public partial class ProgressDialog
	{
		/// <summary>
		/// Progress bar over a read-only log, Cancel and OK.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.ProgressDialog";
			this.Title = global::Mono.Unix.Catalog.GetString("Выполнение");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = ((uint)(2));
			// The bar is the first child of the content box; nothing here sets its fraction, so it
			// starts empty.
			this.progressbar1 = new global::Gtk.ProgressBar();
			this.progressbar1.Name = "progressbar1";
			w1.Add(this.progressbar1);
			global::Gtk.Box.BoxChild w2 = (global::Gtk.Box.BoxChild)w1[this.progressbar1];
			w2.Position = 0;
			w2.Expand = false;
			// Expand and Fill off keep the bar at its natural height, while the log below is
			// packed with the defaults and takes the remaining height.
			w2.Fill = false;
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = ((global::Gtk.ShadowType)(1));
			this.textview1 = new global::Gtk.TextView();
			this.textview1.Name = "textview1";
			this.textview1.CanFocus = true;
			// The log is read-only but can still take focus, so its text can be selected.
			this.textview1.Editable = false;
			this.GtkScrolledWindow.Add(this.textview1);
			w1.Add(this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w3 = (global::Gtk.Box.BoxChild)w1[this.GtkScrolledWindow];
			w3.Position = 1;
			global::Gtk.HButtonBox wa = this.ActionArea;
			wa.Name = "dialog1_ActionArea";
			wa.Spacing = 10;
			wa.BorderWidth = ((uint)(5));
			wa.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			// Both buttons only produce their response codes; Build connects no handlers for them.
			this.AddActionWidget(this.buttonOk, -5);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 300;
			// Show comes last, and unlike in the other dialogs nothing is connected after it.
			this.Show();
		}
	}

	public partial class ReportSettingsDialog
	{
		/// <summary>
		/// Agreement number and date, reward, report period and the report kinds, Cancel and OK.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.ReportSettingsDialog";
			this.Title = global::Mono.Unix.Catalog.GetString("Параметры отчёта");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = ((uint)(2));
			// The table has four rows and two columns: labels sit in column 0 and inputs in column
			// 1, except in row 3, where the period picker spans both columns.
			this.table1 = new global::Gtk.Table(((uint)(4)), ((uint)(2)), false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = ((uint)(6));
			this.table1.ColumnSpacing = ((uint)(6));
			this.label3 = new global::Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = global::Mono.Unix.Catalog.GetString("Договор №");
			this.table1.Add(this.label3);
			global::Gtk.Table.TableChild w2 = (global::Gtk.Table.TableChild)this.table1[this.label3];
			// Only BottomAttach 1 and RightAttach 1 are set, so this label takes the top-left
			// cell, row 0 and column 0.
			w2.BottomAttach = ((uint)(1));
			w2.RightAttach = ((uint)(1));
			// AttachOptions 4 is Fill, so the label fills its cell but claims no spare width; with
			// Xalign 0, its text sits at the left.
			w2.XOptions = ((global::Gtk.AttachOptions)((4)));
			w2.YOptions = ((global::Gtk.AttachOptions)(4));
			this.agreementNumEntry = new global::Gtk.Entry();
			this.agreementNumEntry.Name = "agreementNumEntry";
			this.agreementNumEntry.CanFocus = true;
			this.agreementNumEntry.IsEditable = true;
			this.table1.Add(this.agreementNumEntry);
			global::Gtk.Table.TableChild w3 = (global::Gtk.Table.TableChild)this.table1[this.agreementNumEntry];
			w3.BottomAttach = ((uint)(1));
			w3.LeftAttach = ((uint)(1));
			w3.RightAttach = ((uint)(2));
			// 4 | 1 is Fill plus Expand, so the input column takes all the extra width. A cell
			// runs from LeftAttach to RightAttach, here from column 1 to 2.
			w3.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w3.YOptions = ((global::Gtk.AttachOptions)(4));
			this.label4 = new global::Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = global::Mono.Unix.Catalog.GetString("Дата договора");
			this.table1.Add(this.label4);
			global::Gtk.Table.TableChild w4 = (global::Gtk.Table.TableChild)this.table1[this.label4];
			// TopAttach 1 and BottomAttach 2 place this label in the second row; LeftAttach stays
			// 0.
			w4.TopAttach = ((uint)(1));
			w4.BottomAttach = ((uint)(2));
			w4.RightAttach = ((uint)(1));
			w4.XOptions = ((global::Gtk.AttachOptions)((4)));
			w4.YOptions = ((global::Gtk.AttachOptions)(4));
			// The date picker takes row 1, column 1, with the same Fill and Expand options as the
			// entry above it.
			this.agreementDatePicker = new global::QSWidgetLib.DatePicker();
			this.agreementDatePicker.Name = "agreementDatePicker";
			this.table1.Add(this.agreementDatePicker);
			global::Gtk.Table.TableChild w5 = (global::Gtk.Table.TableChild)this.table1[this.agreementDatePicker];
			w5.TopAttach = ((uint)(1));
			w5.BottomAttach = ((uint)(2));
			w5.LeftAttach = ((uint)(1));
			w5.RightAttach = ((uint)(2));
			w5.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w5.YOptions = ((global::Gtk.AttachOptions)(4));
			// Row 2 holds the reward label and its spin button.
			this.label5 = new global::Gtk.Label();
			this.label5.Name = "label5";
			this.label5.Xalign = 0F;
			this.label5.LabelProp = global::Mono.Unix.Catalog.GetString("Вознаграждение");
			this.table1.Add(this.label5);
			global::Gtk.Table.TableChild w6 = (global::Gtk.Table.TableChild)this.table1[this.label5];
			w6.TopAttach = ((uint)(2));
			w6.BottomAttach = ((uint)(3));
			w6.RightAttach = ((uint)(1));
			w6.XOptions = ((global::Gtk.AttachOptions)((4)));
			w6.YOptions = ((global::Gtk.AttachOptions)(4));
			// The spin button allows 0 to 100000000 in steps of 1, and Digits 2 shows two
			// decimals, for example 1500.50.
			this.rewardCountSpin = new global::Gtk.SpinButton(0D, 100000000D, 1D);
			this.rewardCountSpin.Name = "rewardCountSpin";
			this.rewardCountSpin.CanFocus = true;
			this.rewardCountSpin.Digits = ((uint)(2));
			this.table1.Add(this.rewardCountSpin);
			global::Gtk.Table.TableChild w7 = (global::Gtk.Table.TableChild)this.table1[this.rewardCountSpin];
			w7.TopAttach = ((uint)(2));
			w7.BottomAttach = ((uint)(3));
			w7.LeftAttach = ((uint)(1));
			w7.RightAttach = ((uint)(2));
			w7.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w7.YOptions = ((global::Gtk.AttachOptions)(4));
			this.reportPeriodPicker = new global::QSWidgetLib.SelectPeriod();
			this.reportPeriodPicker.Name = "reportPeriodPicker";
			this.table1.Add(this.reportPeriodPicker);
			global::Gtk.Table.TableChild w8 = (global::Gtk.Table.TableChild)this.table1[this.reportPeriodPicker];
			w8.TopAttach = ((uint)(3));
			w8.BottomAttach = ((uint)(4));
			// LeftAttach stays 0 and RightAttach is 2, so the period picker covers both columns of
			// row 3.
			w8.RightAttach = ((uint)(2));
			w8.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w8.YOptions = ((global::Gtk.AttachOptions)(4));
			w1.Add(this.table1);
			global::Gtk.Box.BoxChild w9 = (global::Gtk.Box.BoxChild)w1[this.table1];
			w9.Position = 0;
			w9.Expand = false;
			// The table keeps its natural height at the top of the content box.
			w9.Fill = false;
			this.hbox5 = new global::Gtk.HBox();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			// The two check boxes below sit side by side in hbox5 at their natural size. Build
			// makes neither active, so both start unchecked.
			this.cbVoisKim = new global::Gtk.CheckButton();
			this.cbVoisKim.Name = "cbVoisKim";
			this.cbVoisKim.CanFocus = true;
			this.cbVoisKim.Label = global::Mono.Unix.Catalog.GetString("ВОИС КИМ");
			this.cbVoisKim.DrawIndicator = true;
			this.cbVoisKim.UseUnderline = true;
			this.hbox5.Add(this.cbVoisKim);
			global::Gtk.Box.BoxChild w10 = (global::Gtk.Box.BoxChild)this.hbox5[this.cbVoisKim];
			w10.Position = 0;
			w10.Expand = false;
			w10.Fill = false;
			this.cbRao = new global::Gtk.CheckButton();
			this.cbRao.Name = "cbRao";
			this.cbRao.CanFocus = true;
			this.cbRao.Label = global::Mono.Unix.Catalog.GetString("РАО");
			this.cbRao.DrawIndicator = true;
			this.cbRao.UseUnderline = true;
			this.hbox5.Add(this.cbRao);
			global::Gtk.Box.BoxChild w11 = (global::Gtk.Box.BoxChild)this.hbox5[this.cbRao];
			w11.Position = 1;
			w11.Expand = false;
			w11.Fill = false;
			// The check-box row is packed at position 1 below the table, also at natural height,
			// which leaves the rest of the content box empty.
			w1.Add(this.hbox5);
			global::Gtk.Box.BoxChild w12 = (global::Gtk.Box.BoxChild)w1[this.hbox5];
			w12.Position = 1;
			w12.Expand = false;
			w12.Fill = false;
			global::Gtk.HButtonBox wa = this.ActionArea;
			wa.Name = "dialog1_ActionArea";
			wa.Spacing = 10;
			wa.BorderWidth = ((uint)(5));
			wa.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			this.AddActionWidget(this.buttonOk, -5);
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 300;
			// Nothing is connected after Show; Build adds no handlers for this dialog.
			this.Show();
		}
	}

	public partial class AddPlayerDialog
	{
		/// <summary>
		/// Name, address, group and playlist; the play hours appear once a playlist is chosen. OK and Cancel close the dialog.
		/// </summary>
		protected virtual void Build()
		{
			global::Stetic.Gui.Initialize(this);
			this.Name = "TorroRen.CMS.AddPlayerDialog";
			this.Title = global::Mono.Unix.Catalog.GetString("Добавление плеера");
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;
			global::Gtk.VBox w1 = this.VBox;
			w1.Name = "dialog1_VBox";
			w1.BorderWidth = ((uint)(2));
			this.vbox2 = new global::Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// The table has four rows and two columns: name, address, group and playlist, each
			// with a label in column 0 and an input in column 1 that takes the extra width.
			this.PropertiesTable = new global::Gtk.Table(((uint)(4)), ((uint)(2)), false);
			this.PropertiesTable.Name = "PropertiesTable";
			this.PropertiesTable.RowSpacing = ((uint)(6));
			this.PropertiesTable.ColumnSpacing = ((uint)(6));
			// Each label is left-aligned with Xalign 0 and placed with Fill only in column 0, as
			// in the report dialog.
			this.NameLabel = new global::Gtk.Label();
			this.NameLabel.Name = "NameLabel";
			this.NameLabel.Xalign = 0F;
			this.NameLabel.LabelProp = global::Mono.Unix.Catalog.GetString("Название");
			this.PropertiesTable.Add(this.NameLabel);
			global::Gtk.Table.TableChild w2 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.NameLabel];
			w2.BottomAttach = ((uint)(1));
			w2.RightAttach = ((uint)(1));
			w2.XOptions = ((global::Gtk.AttachOptions)((4)));
			w2.YOptions = ((global::Gtk.AttachOptions)(4));
			this.NameEntry = new global::Gtk.Entry();
			this.NameEntry.Name = "NameEntry";
			this.NameEntry.CanFocus = true;
			this.NameEntry.IsEditable = true;
			this.PropertiesTable.Add(this.NameEntry);
			global::Gtk.Table.TableChild w3 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.NameEntry];
			w3.BottomAttach = ((uint)(1));
			w3.LeftAttach = ((uint)(1));
			w3.RightAttach = ((uint)(2));
			w3.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w3.YOptions = ((global::Gtk.AttachOptions)(4));
			// Row 1 holds the address label and entry, placed the same way as row 0.
			this.AddressLabel = new global::Gtk.Label();
			this.AddressLabel.Name = "AddressLabel";
			this.AddressLabel.Xalign = 0F;
			this.AddressLabel.LabelProp = global::Mono.Unix.Catalog.GetString("Адрес");
			this.PropertiesTable.Add(this.AddressLabel);
			global::Gtk.Table.TableChild w4 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.AddressLabel];
			w4.TopAttach = ((uint)(1));
			w4.BottomAttach = ((uint)(2));
			w4.RightAttach = ((uint)(1));
			w4.XOptions = ((global::Gtk.AttachOptions)((4)));
			w4.YOptions = ((global::Gtk.AttachOptions)(4));
			this.AddressEntry = new global::Gtk.Entry();
			this.AddressEntry.Name = "AddressEntry";
			this.AddressEntry.CanFocus = true;
			this.AddressEntry.IsEditable = true;
			this.PropertiesTable.Add(this.AddressEntry);
			global::Gtk.Table.TableChild w5 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.AddressEntry];
			w5.TopAttach = ((uint)(1));
			w5.BottomAttach = ((uint)(2));
			w5.LeftAttach = ((uint)(1));
			w5.RightAttach = ((uint)(2));
			w5.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w5.YOptions = ((global::Gtk.AttachOptions)(4));
			// Row 2 holds the group label and its combo box.
			this.groupLabel = new global::Gtk.Label();
			this.groupLabel.Name = "groupLabel";
			this.groupLabel.Xalign = 0F;
			this.groupLabel.LabelProp = global::Mono.Unix.Catalog.GetString("Группа");
			this.PropertiesTable.Add(this.groupLabel);
			global::Gtk.Table.TableChild w6 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.groupLabel];
			w6.TopAttach = ((uint)(2));
			w6.BottomAttach = ((uint)(3));
			w6.RightAttach = ((uint)(1));
			w6.XOptions = ((global::Gtk.AttachOptions)((4)));
			w6.YOptions = ((global::Gtk.AttachOptions)(4));
			// A text-only combo box: its items are plain strings, and the user can pick one but
			// not type.
			this.groupComboBox = global::Gtk.ComboBox.NewText();
			this.groupComboBox.Name = "groupComboBox";
			this.PropertiesTable.Add(this.groupComboBox);
			global::Gtk.Table.TableChild w7 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.groupComboBox];
			w7.TopAttach = ((uint)(2));
			w7.BottomAttach = ((uint)(3));
			w7.LeftAttach = ((uint)(1));
			w7.RightAttach = ((uint)(2));
			w7.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w7.YOptions = ((global::Gtk.AttachOptions)(4));
			// Row 3 holds the playlist label and its editable combo.
			this.PlaylistSelectLabel = new global::Gtk.Label();
			this.PlaylistSelectLabel.Name = "PlaylistSelectLabel";
			this.PlaylistSelectLabel.Xalign = 0F;
			this.PlaylistSelectLabel.LabelProp = global::Mono.Unix.Catalog.GetString("Плейлист");
			this.PropertiesTable.Add(this.PlaylistSelectLabel);
			global::Gtk.Table.TableChild w8 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.PlaylistSelectLabel];
			w8.TopAttach = ((uint)(3));
			w8.BottomAttach = ((uint)(4));
			w8.RightAttach = ((uint)(1));
			w8.XOptions = ((global::Gtk.AttachOptions)((4)));
			w8.YOptions = ((global::Gtk.AttachOptions)(4));
			// ComboBoxEntry.NewText pairs a text list with an editable entry, so a playlist can be
			// either picked or typed.
			this.PlaylistComboBoxEntry = global::Gtk.ComboBoxEntry.NewText();
			this.PlaylistComboBoxEntry.Name = "PlaylistComboBoxEntry";
			this.PropertiesTable.Add(this.PlaylistComboBoxEntry);
			global::Gtk.Table.TableChild w9 = (global::Gtk.Table.TableChild)this.PropertiesTable[this.PlaylistComboBoxEntry];
			w9.TopAttach = ((uint)(3));
			w9.BottomAttach = ((uint)(4));
			w9.LeftAttach = ((uint)(1));
			w9.RightAttach = ((uint)(2));
			w9.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w9.YOptions = ((global::Gtk.AttachOptions)(4));
			this.vbox2.Add(this.PropertiesTable);
			global::Gtk.Box.BoxChild w10 = (global::Gtk.Box.BoxChild)this.vbox2[this.PropertiesTable];
			w10.Position = 0;
			w10.Expand = false;
			// The property table keeps its natural height at the top of vbox2, and the time table
			// follows at position 1.
			w10.Fill = false;
			// The second table, two rows by two columns, holds the start and end time entries.
			this.timeTable = new global::Gtk.Table(((uint)(2)), ((uint)(2)), false);
			this.timeTable.Name = "timeTable";
			this.timeTable.RowSpacing = ((uint)(6));
			this.timeTable.ColumnSpacing = ((uint)(6));
			this.label3 = new global::Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = global::Mono.Unix.Catalog.GetString("Начало работы");
			this.timeTable.Add(this.label3);
			global::Gtk.Table.TableChild w11 = (global::Gtk.Table.TableChild)this.timeTable[this.label3];
			w11.BottomAttach = ((uint)(1));
			w11.RightAttach = ((uint)(1));
			w11.XOptions = ((global::Gtk.AttachOptions)((4)));
			w11.YOptions = ((global::Gtk.AttachOptions)(4));
			// TimeFromEntry takes row 0, column 1 of the time table, and TimeToEntry takes row 1;
			// both expand across the spare width.
			this.TimeFromEntry = new global::Gtk.Entry();
			this.TimeFromEntry.Name = "TimeFromEntry";
			this.TimeFromEntry.CanFocus = true;
			// Times are typed as free text, and Build puts no format or limit on them.
			this.TimeFromEntry.IsEditable = true;
			this.timeTable.Add(this.TimeFromEntry);
			global::Gtk.Table.TableChild w12 = (global::Gtk.Table.TableChild)this.timeTable[this.TimeFromEntry];
			w12.BottomAttach = ((uint)(1));
			w12.LeftAttach = ((uint)(1));
			w12.RightAttach = ((uint)(2));
			w12.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w12.YOptions = ((global::Gtk.AttachOptions)(4));
			this.label4 = new global::Gtk.Label();
			this.label4.Name = "label4";
			this.label4.Xalign = 0F;
			this.label4.LabelProp = global::Mono.Unix.Catalog.GetString("Окончание работы");
			this.timeTable.Add(this.label4);
			global::Gtk.Table.TableChild w13 = (global::Gtk.Table.TableChild)this.timeTable[this.label4];
			w13.TopAttach = ((uint)(1));
			w13.BottomAttach = ((uint)(2));
			w13.RightAttach = ((uint)(1));
			w13.XOptions = ((global::Gtk.AttachOptions)((4)));
			w13.YOptions = ((global::Gtk.AttachOptions)(4));
			this.TimeToEntry = new global::Gtk.Entry();
			this.TimeToEntry.Name = "TimeToEntry";
			this.TimeToEntry.CanFocus = true;
			this.TimeToEntry.IsEditable = true;
			this.timeTable.Add(this.TimeToEntry);
			global::Gtk.Table.TableChild w14 = (global::Gtk.Table.TableChild)this.timeTable[this.TimeToEntry];
			w14.TopAttach = ((uint)(1));
			w14.BottomAttach = ((uint)(2));
			w14.LeftAttach = ((uint)(1));
			w14.RightAttach = ((uint)(2));
			w14.XOptions = ((global::Gtk.AttachOptions)((4) | (1)));
			w14.YOptions = ((global::Gtk.AttachOptions)(4));
			this.vbox2.Add(this.timeTable);
			global::Gtk.Box.BoxChild w15 = (global::Gtk.Box.BoxChild)this.vbox2[this.timeTable];
			w15.Position = 1;
			w15.Expand = false;
			w15.Fill = false;
			w1.Add(this.vbox2);
			global::Gtk.Box.BoxChild w16 = (global::Gtk.Box.BoxChild)w1[this.vbox2];
			// vbox2 is packed with the default expand, and both tables inside it keep their
			// natural height at its top.
			w16.Position = 0;
			global::Gtk.HButtonBox wa = this.ActionArea;
			wa.Name = "dialog1_ActionArea";
			wa.Spacing = 10;
			wa.BorderWidth = ((uint)(5));
			wa.LayoutStyle = global::Gtk.ButtonBoxStyle.End;
			this.buttonCancel = new global::Gtk.Button();
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-cancel";
			this.AddActionWidget(this.buttonCancel, -6);
			this.buttonOk = new global::Gtk.Button();
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-ok";
			// -5 makes OK end Run with the OK response; a separate Clicked handler is also
			// connected below.
			this.AddActionWidget(this.buttonOk, -5);
			if ((this.Child != null))
			{
				// ShowAll makes every widget visible, the time table included.
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			// At 220 pixels, this default height is the smallest among these dialogs.
			this.DefaultHeight = 220;
			// Hide must follow ShowAll, which would otherwise leave the time rows visible, and
			// must come before Show so that the window first appears without them.
			this.timeTable.Hide();
			this.Show();
			// Handlers are connected after Show, so filling the fields during Build never triggers
			// them; each entry and combo box then reports its own changes.
			this.NameEntry.Changed += new global::System.EventHandler(this.OnNameEntryTextChanged);
			this.AddressEntry.Changed += new global::System.EventHandler(this.OnAddressEntryTextChanged);
			this.groupComboBox.Changed += new global::System.EventHandler(this.OnGroupComboBoxChanged);
			this.PlaylistComboBoxEntry.Changed += new global::System.EventHandler(this.OnPlaylistComboBoxChanged);
			this.TimeFromEntry.Changed += new global::System.EventHandler(this.OnTimeFromEntryTextChanged);
			this.TimeToEntry.Changed += new global::System.EventHandler(this.OnTimeToEntryTextChanged);
			// Cancel and OK each get their own Clicked handler, in addition to the response
			// emitted through AddActionWidget.
			this.buttonCancel.Clicked += new global::System.EventHandler(this.OnCancelButtonClicked);
			this.buttonOk.Clicked += new global::System.EventHandler(this.OnOkButtonClicked);
		}
	}
}
