/*
 * Builds the widget tree of PlayerProperties: a toolbar with save and undo actions above six
 * framed sections, stacked in one vertical box. The sections cover volume, fade, default duration,
 * video size, alerts and traffic limits. Here the sliders get their ranges and starting values,
 * and the combos, entries and check boxes get their initial text and states. These stay on screen
 * until a player's data is read over them. Event handlers are attached only at the very end of
 * Build, so none of the setup assignments before that point fire them.
 */
namespace TorroRen.CMS
{
	public partial class PlayerProperties
	{
		/// <summary>
		/// Holds the action group and the toolbar described by the XML string in Build. It is
		/// handed to the bin container at the end of Build.
		/// </summary>
		private Gtk.UIManager UIManager;
		private Gtk.Action savePlayerSettingsAction;
		private Gtk.Action undoPlayerSettingsAction;
		private Gtk.VBox vbox2;
		private Gtk.Toolbar toolbar2;
		private Gtk.Frame VolumeFrame;
		private Gtk.Alignment GtkAlignment;
		private Gtk.Table table1;
		private Gtk.Label BgVideoVolumeLabel;
		/// <summary>
		/// The four volume sliders: BgVolumeScale, BgVideoVolumeScale, ReelVolumeScale and
		/// VideoReelVolumeScale. ReadPlayerData and ReadVolume fill them, and UpdateVolume saves
		/// them.
		/// </summary>
		private Gtk.HScale BgVideoVolumeScale;
		private Gtk.Label BgVolumeLabel;
		private Gtk.HScale BgVolumeScale;
		private Gtk.Label label3;
		private Gtk.Label PercentBgVideoVolumeLabel;
		private Gtk.Label PercentBgVolumeLabel;
		private Gtk.Label PercentReelVolumeLabel;
		private Gtk.Label PercentReelVolumeLabel1;
		private Gtk.Label ReelVolumeLabel;
		private Gtk.HScale ReelVolumeScale;
		private Gtk.HScale VideoReelVolumeScale;
		private Gtk.Label VolumeLabel;
		private Gtk.Frame FadeFrame;
		private Gtk.Alignment GtkAlignment5;
		private Gtk.Table table3;
		private Gtk.Label CrossfadeLabel;
		/// <summary>
		/// CrossfadeScale, ReelsFadeScale, VideoFadeScale and VideoReelFadeScale feed the two
		/// FadeParams objects built in UpdateFade.
		/// </summary>
		private Gtk.HScale CrossfadeScale;
		private Gtk.Label label1;
		private Gtk.Label label2;
		private Gtk.HScale ReelsFadeScale;
		private Gtk.Label ReelsLabel;
		private Gtk.Label SCrossfadeLabel;
		private Gtk.Label SReelsLabel;
		private Gtk.Label SReelsLabel1;
		private Gtk.Label SReelsLabel2;
		private Gtk.HScale VideoFadeScale;
		private Gtk.HScale VideoReelFadeScale;
		private Gtk.Label VolumeLabel1;
		private Gtk.Frame FadeFrame1;
		private Gtk.Alignment GtkAlignment6;
		private Gtk.Table table4;
		private Gtk.Button DefaultDurationApplyButton;
		private Gtk.Label DefaultDurationLabel;
		private Gtk.HScale DefaultDurationScale;
		private Gtk.Label SCrossfadeLabel1;
		private Gtk.Label AdditionalLabel;
		private Gtk.Frame VideoFrame;
		private Gtk.Alignment GtkAlignment2;
		private Gtk.Table table2;
		/// <summary>
		/// Editable combos whose Entry.Text, not the selected item, is what ReadPlayerData sets and
		/// UpdateMetrics parses.
		/// </summary>
		private Gtk.ComboBoxEntry HeightCombo;
		private Gtk.Label HeightLabel;
		private Gtk.ComboBoxEntry WidthCombo;
		private Gtk.Label WidthLabel;
		private Gtk.Label VideoLabel;
		private Gtk.Frame ControlFrame;
		private Gtk.Alignment GtkAlignment3;
		private Gtk.CheckButton ReportDisableCheck;
		private Gtk.Label ParamsFrame;
		private Gtk.Frame TrafficFrame;
		private Gtk.Alignment GtkAlignment4;
		private Gtk.VBox vbox3;
		private Gtk.HBox hbox2;
		private Gtk.CheckButton EnableTrafficCheck;
		private Gtk.Button TrafficApplyButton;
		/// <summary>
		/// The traffic table's Sensitive flag follows EnableTrafficCheck. It is set both in
		/// FillLimits and in the Toggled handler.
		/// </summary>
		private Gtk.Table TrafficTable;
		private Gtk.HBox hbox1;
		/// <summary>
		/// The seven day check boxes map to bits 1 to 64 in ParseLimits. Their labels are also used
		/// in the log line written by UpdateLimits.
		/// </summary>
		private Gtk.CheckButton MoCheck;
		private Gtk.CheckButton TuCheck;
		private Gtk.CheckButton WeCheck;
		private Gtk.CheckButton ThCheck;
		private Gtk.CheckButton FrCheck;
		private Gtk.CheckButton SaCheck;
		private Gtk.CheckButton SuCheck;
		private Gtk.HBox hbox3;
		private Gtk.Label TimeFromLabel;
		private Gtk.Entry TrafficTimeFromEntry;
		private Gtk.Label TimeToLabel;
		private Gtk.Entry TrafficTimeToEntry;
		private Gtk.HBox hbox5;
		private Gtk.Label DayLabel;
		private Gtk.Entry TrafficDayEntry;
		private Gtk.Label WeekLabel;
		private Gtk.Entry TrafficWeekEntry;
		private Gtk.Label MonthLabel;
		private Gtk.Entry TrafficMonthEntry;
		private Gtk.Label TrafficTimeLabel;
		private Gtk.Label TrafficVolumeLabel;
		private Gtk.Label TrafficWeekdayLabel;
		private Gtk.Label LimitsFrameLabel;

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			// w1 is kept until the end of Build, where SetUiManager gives it the UI manager
			// created next.
			Stetic.BinContainer w1 = Stetic.BinContainer.Attach(this);
			this.UIManager = new Gtk.UIManager();
			Gtk.ActionGroup w2 = new Gtk.ActionGroup("Default");
			// Each action's name must match an action attribute in the toolbar XML passed to
			// AddUiFromString below. The last argument is a stock icon id, and these two actions
			// take no label or tooltip.
			this.savePlayerSettingsAction = new Gtk.Action("savePlayerSettingsAction", null, null, "gtk-save");
			w2.Add(this.savePlayerSettingsAction, null);
			this.undoPlayerSettingsAction = new Gtk.Action("undoPlayerSettingsAction", null, null, "gtk-undo");
			w2.Add(this.undoPlayerSettingsAction, null);
			// The group is inserted at position 0 of the manager before the XML is added, so the
			// toolbar items can find their actions by name.
			this.UIManager.InsertActionGroup(w2, 0);
			this.Name = "TorroRen.CMS.PlayerProperties";

			this.vbox2 = new Gtk.VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// The XML declares toolbar2 with one tool item per action. GetWidget then fetches it
			// by the path "/toolbar2", and the cast relies on that element being a toolbar.
			this.UIManager.AddUiFromString("<ui><toolbar name='toolbar2'><toolitem name='savePlayerSettingsAction' action='savePlayerSettingsAction'/><toolitem name='undoPlayerSettingsAction' action='undoPlayerSettingsAction'/></toolbar></ui>");
			this.toolbar2 = (Gtk.Toolbar)this.UIManager.GetWidget("/toolbar2");
			this.toolbar2.Name = "toolbar2";
			this.toolbar2.ShowArrow = false;
			this.vbox2.Add(this.toolbar2);
			// Each box child gets Expand and Fill set to false, so every section keeps its natural
			// height and does not share spare space. Positions 0 to 6 stack the toolbar, volume,
			// fade, duration, video, control and traffic sections from top to bottom.
			Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild)this.vbox2[this.toolbar2];
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;

			this.VolumeFrame = new Gtk.Frame();
			this.VolumeFrame.Name = "VolumeFrame";
			this.VolumeFrame.ShadowType = Gtk.ShadowType.Out;
			this.VolumeFrame.BorderWidth = 1;
			// Every frame below follows this pattern: an Out shadow, a border of 1, and an
			// Alignment with scales of 1 and left padding of 12. The Alignment fills the frame and
			// indents its contents from the frame title.
			this.GtkAlignment = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment.Name = "GtkAlignment";
			this.GtkAlignment.LeftPadding = 12;
			// table1 has 4 rows and 3 columns. Rows 0 to 3 are audio, video, reels and video
			// reels. Column 0 holds the caption, column 1 the slider, and column 2 the percent
			// sign.
			this.table1 = new Gtk.Table(4, 3, false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = 6;
			this.table1.ColumnSpacing = 6;

			this.BgVideoVolumeLabel = new Gtk.Label();
			this.BgVideoVolumeLabel.Name = "BgVideoVolumeLabel";
			this.BgVideoVolumeLabel.Xalign = 0F;
			// Each visible string goes through Mono.Unix.Catalog.GetString, the gettext lookup, so
			// a translation catalog can replace it. Without one, the original Russian text is
			// shown.
			this.BgVideoVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("Видео");
			this.table1.Add(this.BgVideoVolumeLabel);
			// Table.Add attaches a child at column 0, row 0 with Expand|Fill, and the child
			// properties then move it. Captions get XOptions Fill only, so column 0 stays as wide
			// as its widest caption. The sliders keep the default and take the extra width.
			Gtk.Table.TableChild w4 = (Gtk.Table.TableChild)this.table1[this.BgVideoVolumeLabel];
			w4.TopAttach = 1;
			w4.BottomAttach = 2;
			w4.XOptions = Gtk.AttachOptions.Fill;
			w4.YOptions = Gtk.AttachOptions.Fill;

			this.BgVideoVolumeScale = new Gtk.HScale(null);
			this.BgVideoVolumeScale.Name = "BgVideoVolumeScale";
			// Upper is assigned before Value because the adjustment of a new HScale(null) starts
			// with an upper bound of 0, and the value is clamped to the bounds. In the other
			// order, 100 would be clamped to 0.
			this.BgVideoVolumeScale.Adjustment.Upper = 100;
			this.BgVideoVolumeScale.Adjustment.PageIncrement = 20;
			// Arrow keys move the slider by 5 and page keys by 20. Lower stays at its initial 0,
			// so the range is 0 to 100.
			this.BgVideoVolumeScale.Adjustment.StepIncrement = 5;
			this.BgVideoVolumeScale.Adjustment.Value = 100;
			this.BgVideoVolumeScale.DrawValue = true;
			// Digits 0 and ValuePos Right show the current value as a whole number beside the
			// slider, just before the percent label in column 2.
			this.BgVideoVolumeScale.Digits = 0;
			this.BgVideoVolumeScale.ValuePos = Gtk.PositionType.Right;
			this.table1.Add(this.BgVideoVolumeScale);
			Gtk.Table.TableChild w5 = (Gtk.Table.TableChild)this.table1[this.BgVideoVolumeScale];
			w5.TopAttach = 1;
			w5.BottomAttach = 2;
			// LeftAttach 1 to RightAttach 2 places the slider in the middle column of row 1,
			// between the "Видео" caption and its percent sign.
			w5.LeftAttach = 1;
			w5.RightAttach = 2;
			w5.YOptions = Gtk.AttachOptions.Fill;

			this.BgVolumeLabel = new Gtk.Label();
			this.BgVolumeLabel.Name = "BgVolumeLabel";
			this.BgVolumeLabel.Xalign = 0F;
			this.BgVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("Аудио");
			this.table1.Add(this.BgVolumeLabel);
			Gtk.Table.TableChild w6 = (Gtk.Table.TableChild)this.table1[this.BgVolumeLabel];
			w6.XOptions = Gtk.AttachOptions.Fill;
			w6.YOptions = Gtk.AttachOptions.Fill;

			this.BgVolumeScale = new Gtk.HScale(null);
			this.BgVolumeScale.Name = "BgVolumeScale";
			this.BgVolumeScale.Adjustment.Upper = 100;
			this.BgVolumeScale.Adjustment.PageIncrement = 20;
			this.BgVolumeScale.Adjustment.StepIncrement = 5;
			this.BgVolumeScale.Adjustment.Value = 100;
			this.BgVolumeScale.DrawValue = true;
			this.BgVolumeScale.Digits = 0;
			this.BgVolumeScale.ValuePos = Gtk.PositionType.Right;
			this.table1.Add(this.BgVolumeScale);
			Gtk.Table.TableChild w7 = (Gtk.Table.TableChild)this.table1[this.BgVolumeScale];
			w7.LeftAttach = 1;
			w7.RightAttach = 2;
			w7.YOptions = Gtk.AttachOptions.Fill;

			this.label3 = new Gtk.Label();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = Mono.Unix.Catalog.GetString("Видеоролики");
			this.table1.Add(this.label3);
			Gtk.Table.TableChild w8 = (Gtk.Table.TableChild)this.table1[this.label3];
			// Rows 3 to 4 put this caption on the last row, beside VideoReelVolumeScale.
			w8.TopAttach = 3;
			w8.BottomAttach = 4;
			w8.XOptions = Gtk.AttachOptions.Fill;
			w8.YOptions = Gtk.AttachOptions.Fill;

			this.PercentBgVideoVolumeLabel = new Gtk.Label();
			this.PercentBgVideoVolumeLabel.Name = "PercentBgVideoVolumeLabel";
			this.PercentBgVideoVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("%");
			this.table1.Add(this.PercentBgVideoVolumeLabel);
			Gtk.Table.TableChild w9 = (Gtk.Table.TableChild)this.table1[this.PercentBgVideoVolumeLabel];
			w9.TopAttach = 1;
			w9.BottomAttach = 2;
			w9.LeftAttach = 2;
			w9.RightAttach = 3;
			w9.XOptions = Gtk.AttachOptions.Fill;
			w9.YOptions = Gtk.AttachOptions.Fill;

			this.PercentBgVolumeLabel = new Gtk.Label();
			this.PercentBgVolumeLabel.Name = "PercentBgVolumeLabel";
			this.PercentBgVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("%");
			this.table1.Add(this.PercentBgVolumeLabel);
			Gtk.Table.TableChild w10 = (Gtk.Table.TableChild)this.table1[this.PercentBgVolumeLabel];
			w10.LeftAttach = 2;
			w10.RightAttach = 3;
			w10.XOptions = Gtk.AttachOptions.Fill;
			w10.YOptions = Gtk.AttachOptions.Fill;

			this.PercentReelVolumeLabel = new Gtk.Label();
			this.PercentReelVolumeLabel.Name = "PercentReelVolumeLabel";
			this.PercentReelVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("%");
			this.table1.Add(this.PercentReelVolumeLabel);
			Gtk.Table.TableChild w11 = (Gtk.Table.TableChild)this.table1[this.PercentReelVolumeLabel];
			w11.TopAttach = 2;
			w11.BottomAttach = 3;
			w11.LeftAttach = 2;
			w11.RightAttach = 3;
			w11.XOptions = Gtk.AttachOptions.Fill;
			w11.YOptions = Gtk.AttachOptions.Fill;

			this.PercentReelVolumeLabel1 = new Gtk.Label();
			this.PercentReelVolumeLabel1.Name = "PercentReelVolumeLabel1";
			this.PercentReelVolumeLabel1.LabelProp = Mono.Unix.Catalog.GetString("%");
			this.table1.Add(this.PercentReelVolumeLabel1);
			Gtk.Table.TableChild w12 = (Gtk.Table.TableChild)this.table1[this.PercentReelVolumeLabel1];
			w12.TopAttach = 3;
			w12.BottomAttach = 4;
			w12.LeftAttach = 2;
			w12.RightAttach = 3;
			w12.XOptions = Gtk.AttachOptions.Fill;
			w12.YOptions = Gtk.AttachOptions.Fill;

			this.ReelVolumeLabel = new Gtk.Label();
			this.ReelVolumeLabel.Name = "ReelVolumeLabel";
			this.ReelVolumeLabel.Xalign = 0F;
			this.ReelVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("Ролики");
			this.table1.Add(this.ReelVolumeLabel);
			Gtk.Table.TableChild w13 = (Gtk.Table.TableChild)this.table1[this.ReelVolumeLabel];
			w13.TopAttach = 2;
			w13.BottomAttach = 3;
			w13.XOptions = Gtk.AttachOptions.Fill;
			w13.YOptions = Gtk.AttachOptions.Fill;

			this.ReelVolumeScale = new Gtk.HScale(null);
			this.ReelVolumeScale.Name = "ReelVolumeScale";
			this.ReelVolumeScale.Adjustment.Upper = 100;
			this.ReelVolumeScale.Adjustment.PageIncrement = 20;
			this.ReelVolumeScale.Adjustment.StepIncrement = 5;
			this.ReelVolumeScale.Adjustment.Value = 100;
			this.ReelVolumeScale.DrawValue = true;
			this.ReelVolumeScale.Digits = 0;
			this.ReelVolumeScale.ValuePos = Gtk.PositionType.Right;
			this.table1.Add(this.ReelVolumeScale);
			Gtk.Table.TableChild w14 = (Gtk.Table.TableChild)this.table1[this.ReelVolumeScale];
			w14.TopAttach = 2;
			w14.BottomAttach = 3;
			w14.LeftAttach = 1;
			w14.RightAttach = 2;
			w14.YOptions = Gtk.AttachOptions.Fill;

			this.VideoReelVolumeScale = new Gtk.HScale(null);
			this.VideoReelVolumeScale.CanFocus = true;
			this.VideoReelVolumeScale.Name = "VideoReelVolumeScale";
			this.VideoReelVolumeScale.Adjustment.Upper = 100;
			this.VideoReelVolumeScale.Adjustment.PageIncrement = 20;
			this.VideoReelVolumeScale.Adjustment.StepIncrement = 5;
			this.VideoReelVolumeScale.Adjustment.Value = 100;
			this.VideoReelVolumeScale.DrawValue = true;
			this.VideoReelVolumeScale.Digits = 0;
			this.VideoReelVolumeScale.ValuePos = Gtk.PositionType.Right;
			this.table1.Add(this.VideoReelVolumeScale);
			Gtk.Table.TableChild w15 = (Gtk.Table.TableChild)this.table1[this.VideoReelVolumeScale];
			w15.TopAttach = 3;
			w15.BottomAttach = 4;
			w15.LeftAttach = 1;
			w15.RightAttach = 2;
			w15.YOptions = Gtk.AttachOptions.Fill;
			// The nesting is table inside alignment inside frame. The frame title is set through
			// LabelWidget so that the title label can use markup.
			this.GtkAlignment.Add(this.table1);
			this.VolumeFrame.Add(this.GtkAlignment);

			this.VolumeLabel = new Gtk.Label();
			this.VolumeLabel.Name = "VolumeLabel";
			this.VolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("Громкость");
			// With UseMarkup, the title text is parsed as Pango markup. The plain text here
			// contains no tags, so it shows as written.
			this.VolumeLabel.UseMarkup = true;
			this.VolumeFrame.LabelWidget = this.VolumeLabel;
			this.vbox2.Add(this.VolumeFrame);
			Gtk.Box.BoxChild w16 = (Gtk.Box.BoxChild)this.vbox2[this.VolumeFrame];
			w16.Position = 1;
			w16.Expand = false;
			w16.Fill = false;

			this.FadeFrame = new Gtk.Frame();
			this.FadeFrame.Name = "FadeFrame";
			this.FadeFrame.ShadowType = Gtk.ShadowType.Out;
			this.FadeFrame.BorderWidth = 1;
			this.GtkAlignment5 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment5.Name = "GtkAlignment5";
			this.GtkAlignment5.LeftPadding = 12;
			// table3 is 4 rows by 3 columns. Rows 0 to 3 hold crossfade, reels, video and video
			// reels. Column 2 holds the seconds unit label "с" for each row.
			this.table3 = new Gtk.Table(4, 3, false);
			this.table3.Name = "table3";
			this.table3.RowSpacing = 6;
			this.table3.ColumnSpacing = 6;

			this.CrossfadeLabel = new Gtk.Label();
			this.CrossfadeLabel.Name = "CrossfadeLabel";
			this.CrossfadeLabel.Xalign = 0F;
			this.CrossfadeLabel.LabelProp = Mono.Unix.Catalog.GetString("Crossfade");
			this.table3.Add(this.CrossfadeLabel);
			Gtk.Table.TableChild w17 = (Gtk.Table.TableChild)this.table3[this.CrossfadeLabel];
			w17.XOptions = Gtk.AttachOptions.Fill;
			w17.YOptions = Gtk.AttachOptions.Fill;

			this.CrossfadeScale = new Gtk.HScale(null);
			this.CrossfadeScale.Name = "CrossfadeScale";
			// Fade sliders run from 0 to 10 with step 1 and page 4, starting at 5. As with the
			// volume sliders, Value comes after Upper so that 5 is not clamped to 0.
			this.CrossfadeScale.Adjustment.Upper = 10;
			this.CrossfadeScale.Adjustment.PageIncrement = 4;
			this.CrossfadeScale.Adjustment.StepIncrement = 1;
			this.CrossfadeScale.Adjustment.Value = 5;
			this.CrossfadeScale.DrawValue = true;
			this.CrossfadeScale.Digits = 0;
			this.CrossfadeScale.ValuePos = Gtk.PositionType.Right;
			this.table3.Add(this.CrossfadeScale);
			Gtk.Table.TableChild w18 = (Gtk.Table.TableChild)this.table3[this.CrossfadeScale];
			w18.LeftAttach = 1;
			w18.RightAttach = 2;
			w18.YOptions = Gtk.AttachOptions.Fill;

			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString("Видео");
			this.table3.Add(this.label1);
			Gtk.Table.TableChild w19 = (Gtk.Table.TableChild)this.table3[this.label1];
			w19.TopAttach = 2;
			w19.BottomAttach = 3;
			w19.XOptions = Gtk.AttachOptions.Fill;
			w19.YOptions = Gtk.AttachOptions.Fill;

			this.label2 = new Gtk.Label();
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.LabelProp = Mono.Unix.Catalog.GetString("Видеоролики");
			this.table3.Add(this.label2);
			Gtk.Table.TableChild w20 = (Gtk.Table.TableChild)this.table3[this.label2];
			w20.TopAttach = 3;
			w20.BottomAttach = 4;
			w20.XOptions = Gtk.AttachOptions.Fill;
			w20.YOptions = Gtk.AttachOptions.Fill;

			this.ReelsFadeScale = new Gtk.HScale(null);
			this.ReelsFadeScale.Name = "ReelsFadeScale";
			this.ReelsFadeScale.Adjustment.Upper = 10;
			this.ReelsFadeScale.Adjustment.PageIncrement = 4;
			this.ReelsFadeScale.Adjustment.StepIncrement = 1;
			this.ReelsFadeScale.Adjustment.Value = 5;
			this.ReelsFadeScale.DrawValue = true;
			this.ReelsFadeScale.Digits = 0;
			this.ReelsFadeScale.ValuePos = Gtk.PositionType.Right;
			this.table3.Add(this.ReelsFadeScale);
			Gtk.Table.TableChild w21 = (Gtk.Table.TableChild)this.table3[this.ReelsFadeScale];
			// ReelsFadeScale sits in row 1, next to ReelsLabel. VideoFadeScale and
			// VideoReelFadeScale take rows 2 and 3, next to label1 and label2.
			w21.TopAttach = 1;
			w21.BottomAttach = 2;
			w21.LeftAttach = 1;
			w21.RightAttach = 2;
			w21.YOptions = Gtk.AttachOptions.Fill;

			this.ReelsLabel = new Gtk.Label();
			this.ReelsLabel.Name = "ReelsLabel";
			this.ReelsLabel.Xalign = 0F;
			this.ReelsLabel.LabelProp = Mono.Unix.Catalog.GetString("Ролики");
			this.table3.Add(this.ReelsLabel);
			Gtk.Table.TableChild w22 = (Gtk.Table.TableChild)this.table3[this.ReelsLabel];
			w22.TopAttach = 1;
			w22.BottomAttach = 2;
			w22.XOptions = Gtk.AttachOptions.Fill;
			w22.YOptions = Gtk.AttachOptions.Fill;

			this.SCrossfadeLabel = new Gtk.Label();
			this.SCrossfadeLabel.Name = "SCrossfadeLabel";
			this.SCrossfadeLabel.LabelProp = Mono.Unix.Catalog.GetString("с");
			this.table3.Add(this.SCrossfadeLabel);
			Gtk.Table.TableChild w23 = (Gtk.Table.TableChild)this.table3[this.SCrossfadeLabel];
			w23.LeftAttach = 2;
			w23.RightAttach = 3;
			w23.XOptions = Gtk.AttachOptions.Fill;
			w23.YOptions = Gtk.AttachOptions.Fill;

			this.SReelsLabel = new Gtk.Label();
			this.SReelsLabel.Name = "SReelsLabel";
			this.SReelsLabel.LabelProp = Mono.Unix.Catalog.GetString("с");
			this.table3.Add(this.SReelsLabel);
			Gtk.Table.TableChild w24 = (Gtk.Table.TableChild)this.table3[this.SReelsLabel];
			w24.TopAttach = 1;
			w24.BottomAttach = 2;
			w24.LeftAttach = 2;
			w24.RightAttach = 3;
			w24.XOptions = Gtk.AttachOptions.Fill;
			w24.YOptions = Gtk.AttachOptions.Fill;

			this.SReelsLabel1 = new Gtk.Label();
			this.SReelsLabel1.Name = "SReelsLabel1";
			this.SReelsLabel1.LabelProp = Mono.Unix.Catalog.GetString("с");
			this.table3.Add(this.SReelsLabel1);
			Gtk.Table.TableChild w25 = (Gtk.Table.TableChild)this.table3[this.SReelsLabel1];
			w25.TopAttach = 2;
			w25.BottomAttach = 3;
			w25.LeftAttach = 2;
			w25.RightAttach = 3;
			w25.XOptions = Gtk.AttachOptions.Fill;
			w25.YOptions = Gtk.AttachOptions.Fill;

			this.SReelsLabel2 = new Gtk.Label();
			this.SReelsLabel2.Name = "SReelsLabel2";
			this.SReelsLabel2.LabelProp = Mono.Unix.Catalog.GetString("с");
			this.table3.Add(this.SReelsLabel2);
			Gtk.Table.TableChild w26 = (Gtk.Table.TableChild)this.table3[this.SReelsLabel2];
			w26.TopAttach = 3;
			w26.BottomAttach = 4;
			w26.LeftAttach = 2;
			w26.RightAttach = 3;
			w26.XOptions = Gtk.AttachOptions.Fill;
			w26.YOptions = Gtk.AttachOptions.Fill;

			this.VideoFadeScale = new Gtk.HScale(null);
			this.VideoFadeScale.CanFocus = true;
			this.VideoFadeScale.Name = "VideoFadeScale";
			this.VideoFadeScale.Adjustment.Upper = 10;
			this.VideoFadeScale.Adjustment.PageIncrement = 4;
			this.VideoFadeScale.Adjustment.StepIncrement = 1;
			this.VideoFadeScale.Adjustment.Value = 5;
			this.VideoFadeScale.DrawValue = true;
			this.VideoFadeScale.Digits = 0;
			this.VideoFadeScale.ValuePos = Gtk.PositionType.Right;
			this.table3.Add(this.VideoFadeScale);
			Gtk.Table.TableChild w27 = (Gtk.Table.TableChild)this.table3[this.VideoFadeScale];
			// Row 2, column 1 puts this slider next to label1, the "Видео" caption of the fade
			// table.
			w27.TopAttach = 2;
			w27.BottomAttach = 3;
			w27.LeftAttach = 1;
			w27.RightAttach = 2;
			w27.YOptions = Gtk.AttachOptions.Fill;

			this.VideoReelFadeScale = new Gtk.HScale(null);
			this.VideoReelFadeScale.CanFocus = true;
			this.VideoReelFadeScale.Name = "VideoReelFadeScale";
			this.VideoReelFadeScale.Adjustment.Upper = 10;
			this.VideoReelFadeScale.Adjustment.PageIncrement = 4;
			this.VideoReelFadeScale.Adjustment.StepIncrement = 1;
			this.VideoReelFadeScale.Adjustment.Value = 5;
			this.VideoReelFadeScale.DrawValue = true;
			this.VideoReelFadeScale.Digits = 0;
			this.VideoReelFadeScale.ValuePos = Gtk.PositionType.Right;
			this.table3.Add(this.VideoReelFadeScale);
			Gtk.Table.TableChild w28 = (Gtk.Table.TableChild)this.table3[this.VideoReelFadeScale];
			w28.TopAttach = 3;
			w28.BottomAttach = 4;
			w28.LeftAttach = 1;
			w28.RightAttach = 2;
			w28.YOptions = Gtk.AttachOptions.Fill;
			this.GtkAlignment5.Add(this.table3);
			this.FadeFrame.Add(this.GtkAlignment5);

			this.VolumeLabel1 = new Gtk.Label();
			this.VolumeLabel1.Name = "VolumeLabel1";
			this.VolumeLabel1.LabelProp = Mono.Unix.Catalog.GetString("Затухание");
			this.VolumeLabel1.UseMarkup = true;
			this.FadeFrame.LabelWidget = this.VolumeLabel1;
			this.vbox2.Add(this.FadeFrame);
			Gtk.Box.BoxChild w29 = (Gtk.Box.BoxChild)this.vbox2[this.FadeFrame];
			w29.Position = 2;
			w29.Expand = false;
			w29.Fill = false;

			this.FadeFrame1 = new Gtk.Frame();
			this.FadeFrame1.Name = "FadeFrame1";
			this.FadeFrame1.ShadowType = Gtk.ShadowType.Out;
			this.FadeFrame1.BorderWidth = 1;
			this.GtkAlignment6 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment6.Name = "GtkAlignment6";
			this.GtkAlignment6.LeftPadding = 12;
			// table4 is 1 row by 4 columns. It holds a caption label set to no text, the duration
			// slider, its unit label, and the Apply button, from left to right.
			this.table4 = new Gtk.Table(1, 4, false);
			this.table4.Name = "table4";
			this.table4.RowSpacing = 6;
			this.table4.ColumnSpacing = 6;

			this.DefaultDurationApplyButton = new Gtk.Button();
			this.DefaultDurationApplyButton.CanFocus = true;
			this.DefaultDurationApplyButton.Name = "DefaultDurationApplyButton";
			this.DefaultDurationApplyButton.UseUnderline = true;
			this.DefaultDurationApplyButton.FocusOnClick = false;
			this.DefaultDurationApplyButton.Label = Mono.Unix.Catalog.GetString("Применить");
			Gtk.Image w30 = new Gtk.Image();
			w30.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-dialog-warning", Gtk.IconSize.Menu);
			this.DefaultDurationApplyButton.Image = w30;
			this.table4.Add(this.DefaultDurationApplyButton);
			Gtk.Table.TableChild w31 = (Gtk.Table.TableChild)this.table4[this.DefaultDurationApplyButton];
			w31.LeftAttach = 3;
			w31.RightAttach = 4;
			// Shrink|Fill without Expand keeps the Apply button at its natural width at the right
			// end. This leaves the spare width to the slider in column 1.
			w31.XOptions = Gtk.AttachOptions.Shrink | Gtk.AttachOptions.Fill;
			w31.YOptions = Gtk.AttachOptions.Fill;

			this.DefaultDurationLabel = new Gtk.Label();
			this.DefaultDurationLabel.Name = "DefaultDurationLabel";
			this.table4.Add(this.DefaultDurationLabel);
			Gtk.Table.TableChild w32 = (Gtk.Table.TableChild)this.table4[this.DefaultDurationLabel];
			w32.XOptions = Gtk.AttachOptions.Fill;
			w32.YOptions = Gtk.AttachOptions.Fill;

			this.DefaultDurationScale = new Gtk.HScale(null);
			this.DefaultDurationScale.Name = "DefaultDurationScale";
			// The default duration is bounded to 1 to 60 and starts at 10. Because the bounds are
			// set first, a lower value assigned later is raised to 1, such as the 0 that
			// ReadPlayerData may compute from an empty zone list.
			this.DefaultDurationScale.Adjustment.Lower = 1;
			this.DefaultDurationScale.Adjustment.Upper = 60;
			this.DefaultDurationScale.Adjustment.PageIncrement = 4;
			this.DefaultDurationScale.Adjustment.StepIncrement = 1;
			this.DefaultDurationScale.Adjustment.Value = 10;
			this.DefaultDurationScale.DrawValue = true;
			this.DefaultDurationScale.Digits = 0;
			this.DefaultDurationScale.ValuePos = Gtk.PositionType.Right;
			this.table4.Add(this.DefaultDurationScale);
			Gtk.Table.TableChild w33 = (Gtk.Table.TableChild)this.table4[this.DefaultDurationScale];
			w33.LeftAttach = 1;
			w33.RightAttach = 2;
			w33.YOptions = Gtk.AttachOptions.Fill;

			this.SCrossfadeLabel1 = new Gtk.Label();
			this.SCrossfadeLabel1.Name = "SCrossfadeLabel1";
			this.SCrossfadeLabel1.LabelProp = Mono.Unix.Catalog.GetString("с");
			this.table4.Add(this.SCrossfadeLabel1);
			Gtk.Table.TableChild w34 = (Gtk.Table.TableChild)this.table4[this.SCrossfadeLabel1];
			w34.LeftAttach = 2;
			w34.RightAttach = 3;
			w34.XOptions = Gtk.AttachOptions.Fill;
			w34.YOptions = Gtk.AttachOptions.Fill;
			this.GtkAlignment6.Add(this.table4);
			this.FadeFrame1.Add(this.GtkAlignment6);

			this.AdditionalLabel = new Gtk.Label();
			this.AdditionalLabel.Name = "AdditionalLabel";
			this.AdditionalLabel.LabelProp = Mono.Unix.Catalog.GetString("Шаг расчёта программы");
			this.AdditionalLabel.UseMarkup = true;
			this.FadeFrame1.LabelWidget = this.AdditionalLabel;
			this.vbox2.Add(this.FadeFrame1);
			Gtk.Box.BoxChild w35 = (Gtk.Box.BoxChild)this.vbox2[this.FadeFrame1];
			w35.Position = 3;
			w35.Expand = false;
			w35.Fill = false;

			this.VideoFrame = new Gtk.Frame();
			this.VideoFrame.Name = "VideoFrame";
			this.VideoFrame.ShadowType = Gtk.ShadowType.Out;
			this.VideoFrame.BorderWidth = 1;
			this.GtkAlignment2 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment2.Name = "GtkAlignment2";
			this.GtkAlignment2.LeftPadding = 12;
			// table2 is 2 rows by 2 columns. Row 0 holds width and row 1 holds height, each with a
			// caption in column 0 and a combo in column 1.
			this.table2 = new Gtk.Table(2, 2, false);
			this.table2.Name = "table2";
			this.table2.RowSpacing = 6;
			this.table2.ColumnSpacing = 6;

			// NewText makes a combo whose items are plain strings and whose entry also accepts
			// typed text. The list only offers common sizes; UpdateMetrics reads whatever the
			// entry holds.
			this.HeightCombo = Gtk.ComboBoxEntry.NewText();
			// Most items end in a carriage return. Int32.TryParse in UpdateMetrics accepts it as
			// trailing white space, so choosing the item "480\r" saves a height of 480.
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("0\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("480\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("768\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("900\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("1024\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("1080\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("1714\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("2160\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("2664\r"));
			this.HeightCombo.AppendText(Mono.Unix.Catalog.GetString("3112"));
			this.HeightCombo.Name = "HeightCombo";
			// Active 0 selects the first item, so the entry shows it before any player is loaded.
			this.HeightCombo.Active = 0;
			this.table2.Add(this.HeightCombo);
			Gtk.Table.TableChild w36 = (Gtk.Table.TableChild)this.table2[this.HeightCombo];
			w36.TopAttach = 1;
			w36.BottomAttach = 2;
			w36.LeftAttach = 1;
			w36.RightAttach = 2;
			w36.YOptions = Gtk.AttachOptions.Fill;

			this.HeightLabel = new Gtk.Label();
			this.HeightLabel.Name = "HeightLabel";
			this.HeightLabel.Xalign = 0F;
			this.HeightLabel.LabelProp = Mono.Unix.Catalog.GetString("Высота");
			this.table2.Add(this.HeightLabel);
			Gtk.Table.TableChild w37 = (Gtk.Table.TableChild)this.table2[this.HeightLabel];
			w37.TopAttach = 1;
			w37.BottomAttach = 2;
			w37.XOptions = Gtk.AttachOptions.Fill;
			w37.YOptions = Gtk.AttachOptions.Fill;

			this.WidthCombo = Gtk.ComboBoxEntry.NewText();
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("0\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("640\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("1024\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("1280\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("1366\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("1920\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("2048\r"));
			this.WidthCombo.AppendText(Mono.Unix.Catalog.GetString("4096"));
			this.WidthCombo.Name = "WidthCombo";
			this.WidthCombo.Active = 0;
			this.table2.Add(this.WidthCombo);
			Gtk.Table.TableChild w38 = (Gtk.Table.TableChild)this.table2[this.WidthCombo];
			w38.LeftAttach = 1;
			w38.RightAttach = 2;
			w38.YOptions = Gtk.AttachOptions.Fill;

			this.WidthLabel = new Gtk.Label();
			this.WidthLabel.Name = "WidthLabel";
			this.WidthLabel.Xalign = 0F;
			this.WidthLabel.LabelProp = Mono.Unix.Catalog.GetString("Ширина");
			this.table2.Add(this.WidthLabel);
			Gtk.Table.TableChild w39 = (Gtk.Table.TableChild)this.table2[this.WidthLabel];
			w39.XOptions = Gtk.AttachOptions.Fill;
			w39.YOptions = Gtk.AttachOptions.Fill;
			this.GtkAlignment2.Add(this.table2);
			this.VideoFrame.Add(this.GtkAlignment2);

			this.VideoLabel = new Gtk.Label();
			this.VideoLabel.Name = "VideoLabel";
			this.VideoLabel.LabelProp = Mono.Unix.Catalog.GetString("Видео");
			this.VideoLabel.UseMarkup = true;
			this.VideoFrame.LabelWidget = this.VideoLabel;
			this.vbox2.Add(this.VideoFrame);
			Gtk.Box.BoxChild w40 = (Gtk.Box.BoxChild)this.vbox2[this.VideoFrame];
			w40.Position = 4;
			w40.Expand = false;
			w40.Fill = false;

			this.ControlFrame = new Gtk.Frame();
			this.ControlFrame.Name = "ControlFrame";
			this.ControlFrame.ShadowType = Gtk.ShadowType.Out;
			this.ControlFrame.BorderWidth = 1;
			this.GtkAlignment3 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment3.Name = "GtkAlignment3";
			this.GtkAlignment3.LeftPadding = 12;
			// The alert check box is the only child of its alignment, so this section needs no
			// table. ReadReport and UpdateReportDisabled read and write its Active state.
			this.ReportDisableCheck = new Gtk.CheckButton();
			this.ReportDisableCheck.CanFocus = true;
			this.ReportDisableCheck.Name = "ReportDisableCheck";
			this.ReportDisableCheck.Label = Mono.Unix.Catalog.GetString("Отключить рассылку предупреждений");
			this.ReportDisableCheck.DrawIndicator = true;
			this.ReportDisableCheck.UseUnderline = true;
			this.GtkAlignment3.Add(this.ReportDisableCheck);
			this.ControlFrame.Add(this.GtkAlignment3);

			this.ParamsFrame = new Gtk.Label();
			this.ParamsFrame.Name = "ParamsFrame";
			this.ParamsFrame.LabelProp = Mono.Unix.Catalog.GetString("Контроль");
			this.ParamsFrame.UseMarkup = true;
			this.ControlFrame.LabelWidget = this.ParamsFrame;
			this.vbox2.Add(this.ControlFrame);
			Gtk.Box.BoxChild w41 = (Gtk.Box.BoxChild)this.vbox2[this.ControlFrame];
			w41.Position = 5;
			w41.Expand = false;
			w41.Fill = false;

			this.TrafficFrame = new Gtk.Frame();
			this.TrafficFrame.Name = "TrafficFrame";
			this.TrafficFrame.ShadowType = Gtk.ShadowType.Out;
			this.TrafficFrame.BorderWidth = 1;
			this.GtkAlignment4 = new Gtk.Alignment(0F, 0F, 1F, 1F);
			this.GtkAlignment4.Name = "GtkAlignment4";
			this.GtkAlignment4.LeftPadding = 12;
			// vbox3 stacks two rows: hbox2 with the enable check box and Apply button on top, and
			// TrafficTable with the limit fields below.
			this.vbox3 = new Gtk.VBox();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.hbox2 = new Gtk.HBox();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;

			this.EnableTrafficCheck = new Gtk.CheckButton();
			this.EnableTrafficCheck.CanFocus = true;
			this.EnableTrafficCheck.Name = "EnableTrafficCheck";
			this.EnableTrafficCheck.Label = Mono.Unix.Catalog.GetString("Включить ограничения трафика");
			this.EnableTrafficCheck.DrawIndicator = true;
			this.EnableTrafficCheck.UseUnderline = true;
			this.hbox2.Add(this.EnableTrafficCheck);
			// Only Position is set, so the check box keeps the default Expand and Fill and takes
			// the free width. This pushes the Apply button, which does not expand, to the right.
			Gtk.Box.BoxChild w42 = (Gtk.Box.BoxChild)this.hbox2[this.EnableTrafficCheck];
			w42.Position = 0;

			this.TrafficApplyButton = new Gtk.Button();
			this.TrafficApplyButton.CanFocus = true;
			this.TrafficApplyButton.Name = "TrafficApplyButton";
			this.TrafficApplyButton.UseUnderline = true;
			this.TrafficApplyButton.FocusOnClick = false;
			this.TrafficApplyButton.Label = Mono.Unix.Catalog.GetString("Применить");
			Gtk.Image w43 = new Gtk.Image();
			w43.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-apply", Gtk.IconSize.Menu);
			this.TrafficApplyButton.Image = w43;
			this.hbox2.Add(this.TrafficApplyButton);
			Gtk.Box.BoxChild w44 = (Gtk.Box.BoxChild)this.hbox2[this.TrafficApplyButton];
			w44.Position = 1;
			w44.Expand = false;
			w44.Fill = false;
			this.vbox3.Add(this.hbox2);
			Gtk.Box.BoxChild w45 = (Gtk.Box.BoxChild)this.vbox3[this.hbox2];
			w45.Position = 0;
			w45.Expand = false;
			w45.Fill = false;

			this.TrafficTable = new Gtk.Table(3, 2, false);
			// The table starts insensitive to match EnableTrafficCheck, which starts unchecked. It
			// has 3 rows and 2 columns: captions in column 0, and in column 1 the time window (row
			// 0), weekdays (row 1) and volume limits (row 2).
			this.TrafficTable.Sensitive = false;
			this.TrafficTable.Name = "TrafficTable";
			this.TrafficTable.RowSpacing = 6;
			this.TrafficTable.ColumnSpacing = 6;
			this.hbox1 = new Gtk.HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			this.MoCheck = new Gtk.CheckButton();
			this.MoCheck.CanFocus = true;
			this.MoCheck.Name = "MoCheck";
			this.MoCheck.Label = Mono.Unix.Catalog.GetString("Пн");
			// All seven day boxes start checked. If ParseLimits ran before any limits were loaded,
			// it would produce mask 127.
			this.MoCheck.Active = true;
			this.MoCheck.DrawIndicator = true;
			this.MoCheck.UseUnderline = true;
			this.hbox1.Add(this.MoCheck);
			Gtk.Box.BoxChild w46 = (Gtk.Box.BoxChild)this.hbox1[this.MoCheck];
			// Box positions 0 to 6 run from Monday to Sunday, the same order as the bits 1 to 64
			// in ParseLimits.
			w46.Position = 0;

			this.TuCheck = new Gtk.CheckButton();
			this.TuCheck.CanFocus = true;
			this.TuCheck.Name = "TuCheck";
			this.TuCheck.Label = Mono.Unix.Catalog.GetString("Вт");
			this.TuCheck.Active = true;
			this.TuCheck.DrawIndicator = true;
			this.TuCheck.UseUnderline = true;
			this.hbox1.Add(this.TuCheck);
			Gtk.Box.BoxChild w47 = (Gtk.Box.BoxChild)this.hbox1[this.TuCheck];
			w47.Position = 1;

			this.WeCheck = new Gtk.CheckButton();
			this.WeCheck.CanFocus = true;
			this.WeCheck.Name = "WeCheck";
			this.WeCheck.Label = Mono.Unix.Catalog.GetString("Ср");
			this.WeCheck.Active = true;
			this.WeCheck.DrawIndicator = true;
			this.WeCheck.UseUnderline = true;
			this.hbox1.Add(this.WeCheck);
			Gtk.Box.BoxChild w48 = (Gtk.Box.BoxChild)this.hbox1[this.WeCheck];
			w48.Position = 2;

			this.ThCheck = new Gtk.CheckButton();
			this.ThCheck.CanFocus = true;
			this.ThCheck.Name = "ThCheck";
			this.ThCheck.Label = Mono.Unix.Catalog.GetString("Чт");
			this.ThCheck.Active = true;
			this.ThCheck.DrawIndicator = true;
			this.ThCheck.UseUnderline = true;
			this.hbox1.Add(this.ThCheck);
			Gtk.Box.BoxChild w49 = (Gtk.Box.BoxChild)this.hbox1[this.ThCheck];
			w49.Position = 3;

			this.FrCheck = new Gtk.CheckButton();
			this.FrCheck.CanFocus = true;
			this.FrCheck.Name = "FrCheck";
			this.FrCheck.Label = Mono.Unix.Catalog.GetString("Пт");
			this.FrCheck.Active = true;
			this.FrCheck.DrawIndicator = true;
			this.FrCheck.UseUnderline = true;
			this.hbox1.Add(this.FrCheck);
			Gtk.Box.BoxChild w50 = (Gtk.Box.BoxChild)this.hbox1[this.FrCheck];
			w50.Position = 4;

			this.SaCheck = new Gtk.CheckButton();
			this.SaCheck.CanFocus = true;
			this.SaCheck.Name = "SaCheck";
			this.SaCheck.Label = Mono.Unix.Catalog.GetString("Сб");
			this.SaCheck.Active = true;
			this.SaCheck.DrawIndicator = true;
			this.SaCheck.UseUnderline = true;
			this.hbox1.Add(this.SaCheck);
			Gtk.Box.BoxChild w51 = (Gtk.Box.BoxChild)this.hbox1[this.SaCheck];
			w51.Position = 5;

			this.SuCheck = new Gtk.CheckButton();
			this.SuCheck.CanFocus = true;
			this.SuCheck.Name = "SuCheck";
			this.SuCheck.Label = Mono.Unix.Catalog.GetString("Вс");
			this.SuCheck.Active = true;
			this.SuCheck.DrawIndicator = true;
			this.SuCheck.UseUnderline = true;
			this.hbox1.Add(this.SuCheck);
			Gtk.Box.BoxChild w52 = (Gtk.Box.BoxChild)this.hbox1[this.SuCheck];
			w52.Position = 6;
			this.TrafficTable.Add(this.hbox1);
			Gtk.Table.TableChild w53 = (Gtk.Table.TableChild)this.TrafficTable[this.hbox1];
			w53.TopAttach = 1;
			w53.BottomAttach = 2;
			w53.LeftAttach = 1;
			w53.RightAttach = 2;
			w53.YOptions = Gtk.AttachOptions.Fill;

			this.hbox3 = new Gtk.HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			this.TimeFromLabel = new Gtk.Label();
			this.TimeFromLabel.Name = "TimeFromLabel";
			this.TimeFromLabel.LabelProp = Mono.Unix.Catalog.GetString("начиная с");
			this.hbox3.Add(this.TimeFromLabel);
			Gtk.Box.BoxChild w54 = (Gtk.Box.BoxChild)this.hbox3[this.TimeFromLabel];
			w54.Position = 0;
			w54.Expand = false;
			w54.Fill = false;

			this.TrafficTimeFromEntry = new Gtk.Entry();
			this.TrafficTimeFromEntry.CanFocus = true;
			this.TrafficTimeFromEntry.Name = "TrafficTimeFromEntry";
			// ParseLimits reads this text with TimeSpan.TryParse and clamps the result. The start
			// becomes at least zero and the end at most one day.
			this.TrafficTimeFromEntry.Text = Mono.Unix.Catalog.GetString("00:00");
			this.TrafficTimeFromEntry.IsEditable = true;
			this.TrafficTimeFromEntry.InvisibleChar = '●';
			this.hbox3.Add(this.TrafficTimeFromEntry);
			Gtk.Box.BoxChild w55 = (Gtk.Box.BoxChild)this.hbox3[this.TrafficTimeFromEntry];
			w55.Position = 1;

			this.TimeToLabel = new Gtk.Label();
			this.TimeToLabel.Name = "TimeToLabel";
			this.TimeToLabel.LabelProp = Mono.Unix.Catalog.GetString("по");
			this.hbox3.Add(this.TimeToLabel);
			Gtk.Box.BoxChild w56 = (Gtk.Box.BoxChild)this.hbox3[this.TimeToLabel];
			w56.Position = 2;
			w56.Expand = false;
			w56.Fill = false;

			this.TrafficTimeToEntry = new Gtk.Entry();
			this.TrafficTimeToEntry.CanFocus = true;
			this.TrafficTimeToEntry.Name = "TrafficTimeToEntry";
			this.TrafficTimeToEntry.Text = Mono.Unix.Catalog.GetString("24:00");
			this.TrafficTimeToEntry.IsEditable = true;
			this.TrafficTimeToEntry.InvisibleChar = '●';
			this.hbox3.Add(this.TrafficTimeToEntry);
			Gtk.Box.BoxChild w57 = (Gtk.Box.BoxChild)this.hbox3[this.TrafficTimeToEntry];
			w57.Position = 3;
			this.TrafficTable.Add(this.hbox3);
			Gtk.Table.TableChild w58 = (Gtk.Table.TableChild)this.TrafficTable[this.hbox3];
			w58.LeftAttach = 1;
			w58.RightAttach = 2;
			w58.YOptions = Gtk.AttachOptions.Fill;

			this.hbox5 = new Gtk.HBox();
			this.hbox5.Name = "hbox5";
			this.hbox5.Spacing = 6;
			this.DayLabel = new Gtk.Label();
			this.DayLabel.Name = "DayLabel";
			this.DayLabel.LabelProp = Mono.Unix.Catalog.GetString("в сутки");
			this.hbox5.Add(this.DayLabel);
			Gtk.Box.BoxChild w59 = (Gtk.Box.BoxChild)this.hbox5[this.DayLabel];
			w59.Position = 0;
			w59.Expand = false;
			w59.Fill = false;

			this.TrafficDayEntry = new Gtk.Entry();
			this.TrafficDayEntry.CanFocus = true;
			this.TrafficDayEntry.Name = "TrafficDayEntry";
			// The three limit entries start at 1000000. The caption of this row gives the unit as
			// megabytes, and ParseLimits reads each entry as a long, or as 0 if it is not a
			// number.
			this.TrafficDayEntry.Text = Mono.Unix.Catalog.GetString("1000000");
			this.TrafficDayEntry.IsEditable = true;
			this.TrafficDayEntry.InvisibleChar = '●';
			this.hbox5.Add(this.TrafficDayEntry);
			Gtk.Box.BoxChild w60 = (Gtk.Box.BoxChild)this.hbox5[this.TrafficDayEntry];
			w60.Position = 1;

			this.WeekLabel = new Gtk.Label();
			this.WeekLabel.Name = "WeekLabel";
			this.WeekLabel.LabelProp = Mono.Unix.Catalog.GetString("в неделю");
			this.hbox5.Add(this.WeekLabel);
			Gtk.Box.BoxChild w61 = (Gtk.Box.BoxChild)this.hbox5[this.WeekLabel];
			w61.Position = 2;
			w61.Expand = false;
			w61.Fill = false;

			this.TrafficWeekEntry = new Gtk.Entry();
			this.TrafficWeekEntry.CanFocus = true;
			this.TrafficWeekEntry.Name = "TrafficWeekEntry";
			this.TrafficWeekEntry.Text = Mono.Unix.Catalog.GetString("1000000");
			this.TrafficWeekEntry.IsEditable = true;
			this.TrafficWeekEntry.InvisibleChar = '●';
			this.hbox5.Add(this.TrafficWeekEntry);
			Gtk.Box.BoxChild w62 = (Gtk.Box.BoxChild)this.hbox5[this.TrafficWeekEntry];
			w62.Position = 3;

			this.MonthLabel = new Gtk.Label();
			this.MonthLabel.Name = "MonthLabel";
			this.MonthLabel.LabelProp = Mono.Unix.Catalog.GetString("в месяц");
			this.hbox5.Add(this.MonthLabel);
			Gtk.Box.BoxChild w63 = (Gtk.Box.BoxChild)this.hbox5[this.MonthLabel];
			w63.Position = 4;
			w63.Expand = false;
			w63.Fill = false;

			this.TrafficMonthEntry = new Gtk.Entry();
			this.TrafficMonthEntry.CanFocus = true;
			this.TrafficMonthEntry.Name = "TrafficMonthEntry";
			this.TrafficMonthEntry.Text = Mono.Unix.Catalog.GetString("1000000");
			this.TrafficMonthEntry.IsEditable = true;
			this.TrafficMonthEntry.InvisibleChar = '●';
			this.hbox5.Add(this.TrafficMonthEntry);
			Gtk.Box.BoxChild w64 = (Gtk.Box.BoxChild)this.hbox5[this.TrafficMonthEntry];
			w64.Position = 5;
			this.TrafficTable.Add(this.hbox5);
			Gtk.Table.TableChild w65 = (Gtk.Table.TableChild)this.TrafficTable[this.hbox5];
			w65.TopAttach = 2;
			w65.BottomAttach = 3;
			w65.LeftAttach = 1;
			w65.RightAttach = 2;
			w65.YOptions = Gtk.AttachOptions.Fill;

			this.TrafficTimeLabel = new Gtk.Label();
			this.TrafficTimeLabel.Name = "TrafficTimeLabel";
			this.TrafficTimeLabel.LabelProp = Mono.Unix.Catalog.GetString("Допустимое время");
			this.TrafficTable.Add(this.TrafficTimeLabel);
			Gtk.Table.TableChild w66 = (Gtk.Table.TableChild)this.TrafficTable[this.TrafficTimeLabel];
			w66.XOptions = Gtk.AttachOptions.Fill;
			w66.YOptions = Gtk.AttachOptions.Fill;

			this.TrafficVolumeLabel = new Gtk.Label();
			this.TrafficVolumeLabel.Name = "TrafficVolumeLabel";
			// This caption goes in column 0 of row 2, beside hbox5 with the day, week and month
			// entries.
			this.TrafficVolumeLabel.LabelProp = Mono.Unix.Catalog.GetString("Максимальный объём трафика, Мб");
			this.TrafficTable.Add(this.TrafficVolumeLabel);
			Gtk.Table.TableChild w67 = (Gtk.Table.TableChild)this.TrafficTable[this.TrafficVolumeLabel];
			w67.TopAttach = 2;
			w67.BottomAttach = 3;
			w67.XOptions = Gtk.AttachOptions.Fill;
			w67.YOptions = Gtk.AttachOptions.Fill;

			this.TrafficWeekdayLabel = new Gtk.Label();
			this.TrafficWeekdayLabel.Name = "TrafficWeekdayLabel";
			this.TrafficWeekdayLabel.LabelProp = Mono.Unix.Catalog.GetString("Только по дням недели");
			this.TrafficTable.Add(this.TrafficWeekdayLabel);
			Gtk.Table.TableChild w68 = (Gtk.Table.TableChild)this.TrafficTable[this.TrafficWeekdayLabel];
			w68.TopAttach = 1;
			w68.BottomAttach = 2;
			w68.XOptions = Gtk.AttachOptions.Fill;
			w68.YOptions = Gtk.AttachOptions.Fill;
			this.vbox3.Add(this.TrafficTable);
			Gtk.Box.BoxChild w69 = (Gtk.Box.BoxChild)this.vbox3[this.TrafficTable];
			w69.Position = 1;
			w69.Expand = false;
			w69.Fill = false;
			this.GtkAlignment4.Add(this.vbox3);
			this.TrafficFrame.Add(this.GtkAlignment4);

			this.LimitsFrameLabel = new Gtk.Label();
			this.LimitsFrameLabel.Name = "LimitsFrameLabel";
			this.LimitsFrameLabel.LabelProp = Mono.Unix.Catalog.GetString("Ограничения трафика");
			this.LimitsFrameLabel.UseMarkup = true;
			this.TrafficFrame.LabelWidget = this.LimitsFrameLabel;
			this.vbox2.Add(this.TrafficFrame);
			Gtk.Box.BoxChild w70 = (Gtk.Box.BoxChild)this.vbox2[this.TrafficFrame];
			w70.Position = 6;
			w70.Expand = false;
			w70.Fill = false;
			// The finished tree is added as the bin's only child. ShowAll makes the child and
			// every descendant visible, while the Hide call below hides the bin itself, so the
			// containing widget has to show the panel.
			this.Add(this.vbox2);
			if (this.Child != null)
			{
				this.Child.ShowAll();
			}
			// Gives the saved container the UI manager that owns the toolbar actions.
			w1.SetUiManager(UIManager);
			this.Hide();
			// Handlers are connected only after every initial value is set, so assignments such as
			// HeightCombo.Active = 0 or the day boxes' Active = true fire no events during
			// construction.
			this.savePlayerSettingsAction.Activated += new System.EventHandler(this.OnSavePlayerSettingsActionActivated);
			this.undoPlayerSettingsAction.Activated += new System.EventHandler(this.OnUndoPlayerSettingsActionActivated);
			// No handler is attached to any slider. Slider changes reach the database only when
			// the save action runs UpdateVolume, UpdateFade and UpdateDefaultDurationS, or, for
			// the duration, when this button is clicked.
			this.DefaultDurationApplyButton.Clicked += new System.EventHandler(this.OnDefaultDurationApplyButtonClicked);
			this.WidthCombo.Changed += new System.EventHandler(this.OnWidthComboChanged);
			this.WidthCombo.EditingDone += new System.EventHandler(this.OnWidthComboEditingDone);
			this.HeightCombo.Changed += new System.EventHandler(this.OnHeightComboChanged);
			this.HeightCombo.EditingDone += new System.EventHandler(this.OnHeightComboEditingDone);
			this.ReportDisableCheck.Toggled += new System.EventHandler(this.OnReportDisableCheckToggled);
			// Toggling the enable check box switches TrafficTable's sensitivity at once. The
			// traffic Apply button saves only the limits, through UpdateLimits.
			this.EnableTrafficCheck.Toggled += new System.EventHandler(this.OnEnableTrafficCheckToggled);
			this.TrafficApplyButton.Clicked += new System.EventHandler(this.OnTrafficApplyButtonClicked);
		}
	}
}
