/*
 * A plain class with no Gtk base type that holds a time-sheet editor's widgets as fields. These
 * are toolbar actions, a playlist tree view, a from/to date button pair, and DayTimeSheetWidget
 * instances grouped three ways, each group with its own buttons and label.
 */
namespace TorroRen.CMS
{
	using System;

	using Gtk;
	using Gdk;

	using NLog;

	using Mono.Unix;

	using DbLayer.Interface;
	using OpenXml.TemplateGenerators;

	public class TimeSheetWidget
	{
		private UIManager UIManager;
		/// <summary>
		/// The three actions are written as Gtk.Action because both System and Gtk are imported,
		/// and a bare Action would be ambiguous with System.Action.
		/// </summary>
		private Gtk.Action saveAction;
		private Gtk.Action revertToSavedAction;
		private Gtk.Action deleteAction;
		private HPaned hpaned1;
		private ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView AvailPlaylistsList;
		private ScrolledWindow GtkScrolledWindow1;
		private VBox vbox1;
		private Toolbar toolbar1;
		private HBox hbox8;
		private Label label1;
		private Button FromDate;
		private Label label2;
		private Button ToDate;
		private ScrolledWindow scrolledwindow2;
		private Notebook AllDaysTab;
		private ScrolledWindow scrolledwindow1;
		private Table table3;
		/// <summary>
		/// The single-day sheets are numbered 1 to 7, but the day buttons below are declared out of
		/// weekday order, so pair them by name, not by position.
		/// </summary>
		private DayTimeSheetWidget daytimesheetwidget7;
		private DayTimeSheetWidget daytimesheetwidget6;
		private DayTimeSheetWidget daytimesheetwidget5;
		private DayTimeSheetWidget daytimesheetwidget4;
		private DayTimeSheetWidget daytimesheetwidget3;
		private DayTimeSheetWidget daytimesheetwidget2;
		private DayTimeSheetWidget daytimesheetwidget1;
		private Gtk.Button buttonWed;
		private Gtk.Button buttonTue;
		private Gtk.Button buttonThu;
		private Gtk.Button buttonSun;
		private Gtk.Button buttonSat;
		private Gtk.Button buttonMon;
		private Gtk.Button buttonFri;
		private Label AllDaysLabel;
		private Table table4;
		private DayTimeSheetWidget WorkDaysSheet;
		private DayTimeSheetWidget WeekEndSheet;
		private Gtk.Button buttonWorkDays;
		private Gtk.Button buttonWeekEnd;
		private Label WorkDaysLabel;
		private HBox hbox9;
		private Gtk.Button buttonWeek;
		private DayTimeSheetWidget WeekSheet;
		private Label WeekLabel;

		private void Build ()
		{
		}

		public TimeSheetWidget ()
		{
		}
	}
}
