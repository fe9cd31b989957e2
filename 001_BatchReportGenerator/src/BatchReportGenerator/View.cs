/*
 * GTK dialog implementing IView over a list store of PlayerInfoEx objects, shown through a filter
 * that keeps players whose name contains the filter text, sorted by name. Clicking a toggle cell
 * flips the matching flag on the player object and raises CheckedChanged, RaoChanged or
 * VoisKimChanged with the player id and the new value, while OK raises both date events and then
 * GenerationCommited. Setters for players, status and progress are queued with
 * Gtk.Application.Invoke, so they may be called off the GTK thread. The constructor runs Build
 * before touching widgets and creates the filter before the columns and handlers that use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventHandlerExtensions;
using QSWidgetLib;
using Gtk.TreeViewExtensions;
using Common.Logging;

namespace BatchReportGenerator
{
	public partial class View : Gtk.Dialog, IView
	{
		readonly ILog _logger=LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// One column holding whole PlayerInfoEx objects; every renderer and handler reads the
		/// player from column 0.
		/// </summary>
		readonly Gtk.ListStore _playersList= new Gtk.ListStore(typeof(PlayerInfoEx));
		/// <summary>
		/// Readonly, so it is assigned once in the constructor; the tree view displays this filter,
		/// not the store.
		/// </summary>
		readonly Gtk.TreeModelFilter _playersFilter;
		Gtk.Table table1;
		DatePicker datepickerFrom;
		DatePicker datepickerTo;
		Gtk.Label label1;
		Gtk.Label label2;
		Gtk.Entry entryPlayersFilter;
		Gtk.ScrolledWindow GtkScrolledWindow;
		Gtk.TreeView treeview1;
		Gtk.HButtonBox hbuttonbox2;
		Gtk.ToggleButton toggleSelectAll;
		Gtk.ToggleButton toggleRaoAll;
		Gtk.ToggleButton toggleVoisAll;
		Gtk.Label labelStatus;
		Gtk.ProgressBar progressbar1;
		Gtk.Button buttonCancel;
		Gtk.Button buttonOk;
		public List<PlayerInfoEx> Players {
			get {
				var players=new List<PlayerInfoEx>();
				// Walks the filter, not the store, so only players currently visible under the
				// filter text are returned; returning false keeps Foreach going.
				_playersFilter.Foreach((model, path, iter) => 
					{
						var player= model.GetValue(iter, 0) as PlayerInfoEx;
						if (player!=null)
							players.Add(player);
						return false;
					});
				return players;
			}
			set{
				// Queued to the GTK main loop, so a read of Players straight after a set from
				// another thread may not see the new rows yet.
				Gtk.Application.Invoke(delegate {
					_playersList.Clear();
					foreach (var player in value) {
						_playersList.AppendValues(player);
					}
					treeview1.Model=_playersFilter;
					// Sort id 1 is the custom comparer registered in the constructor, not a stored
					// column.
					_playersList.SetSortColumnId(1,Gtk.SortType.Ascending);
				});
			}
		}
		public string StatusText
		{
			get{ return labelStatus.Text;} 
			set{ Gtk.Application.Invoke (delegate {labelStatus.Text=value;});}
		}
		public double PercentText
		{ 
			// The range is 0 to 100, set in the constructor, so callers pass a percentage.
			get{return progressbar1.Adjustment.Value;}
			set{ Gtk.Application.Invoke (delegate {progressbar1 .Adjustment.Value=value;});}
		}

		public View()
		{
			Build();
			progressbar1.Adjustment.Lower = 0;
			progressbar1.Adjustment.Upper = 100;
			buttonCancel.Sensitive=false;
			_playersFilter = new Gtk.TreeModelFilter(_playersList,null);
			AssignEventHandleres();
			CreateColumns();
			// Defaults to the whole previous month: in month M, From is day 1 of M-1 and To is the
			// day before day 1 of M; in January, AddMonths rolls back into December of the prior
			// year.
			var dateFrom = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(-1);
			var dateTo= dateFrom.AddMonths(1).AddDays(-1);
			datepickerFrom.Date = dateFrom;
			datepickerTo.Date = dateTo;
			// Rows with no player or a null or empty Name are hidden. Contains is ordinal and
			// case-sensitive, and empty filter text shows every named player.
			_playersFilter.VisibleFunc = (model,iter) =>
			{
				try
				{
					PlayerInfoEx player;

					if (model!=null && !iter.Equals(Gtk.TreeIter.Zero))
					       player= model.GetValue(iter, 0) as PlayerInfoEx;
					else return false;
					
					if (player==null)
						return false;
					if (!string.IsNullOrEmpty(player.Name) && 
					    player.Name.Contains(entryPlayersFilter.Text))
						return true;
					return false;
				}
				catch(NullReferenceException ex)
				{
					_logger.Error(ex);
					return false;
				}
			};
			// Case-insensitive invariant-culture compare on Name; a null player on either side
			// counts as equal, so its position is left undefined.
			_playersList.SetSortFunc(1, (model, tia, tib) =>
				{
					var a = model.GetValue<PlayerInfoEx>(tia, 0);
					var b = model.GetValue<PlayerInfoEx>(tib, 0);
					if (a==null || b==null) return 0;
					return string.Compare(a.Name,b.Name,StringComparison.InvariantCultureIgnoreCase);
				});
		}

		void CreateColumns()
		{
			// Each toggle column's data function reads its flag from the PlayerInfoEx in column 0,
			// so the check box always mirrors the object, not a separate cell value.
			treeview1.AppendBoolColumn(_playersList, new ColumnDataCore.ColumnData{
				Name = "Selected", DisplayName = string.Empty, Ignored = false, Index = 0
			},(layout, cell, model, iter) =>
			{
				var toggle = cell as Gtk.CellRendererToggle;
				if (toggle!=null)
				{
					var player = model.GetValue<PlayerInfoEx>(iter,0);
					if (player==null) return;
					var active = player.Checked;
					toggle.Active = active;
				}
			},
				(o, args) => 
				{
					if (_playersList==null || args.Path==null) return;
					// args.Path is a path string in the filter model, the one the tree view shows.
					// It must be mapped to the store's path, or a filtered list would flip the
					// wrong player.
					var childPath= new Gtk.TreePath(args.Path);
					var path = _playersFilter.ConvertPathToChildPath(childPath);
					var player= _playersList.GetValue<PlayerInfoEx>(path, 0);
					if (player!=null)
					{
						player.Checked=!player.Checked;
						// Carries the player id and the flag value after flipping, so listeners
						// get the new state.
						CheckedChanged.Invoke(o, EventHandlerExtensions.EventHandlerExtensions.CreateArgs(CheckedChanged,Tuple.Create(player.PlayerID,player.Checked)));
					}
				});
			treeview1.AppendTextColumn(_playersList, "Плеер", (layout, cell, model, iter) =>
			{
				var view = cell as Gtk.CellRendererText;
				if (view != null)
				{
					var item = model.GetValue<PlayerInfoEx>(iter,0);
					if (item==null) return;
					var val = item.Name;
					view.Text = val;
				}
			},1);
			// Same pattern as the selection column, bound to RaoSelected and RaoChanged.
			treeview1.AppendBoolColumn(_playersList, new ColumnDataCore.ColumnData{
				Name = "RAO", DisplayName = "РАО", Ignored = false, Index = 2
			},(layout, cell, model, iter) =>
			{
				var toggle = cell as Gtk.CellRendererToggle;
				if (toggle!=null)
				{
					var player = model.GetValue<PlayerInfoEx>(iter,0);
					if (player==null) return;
					var active = player.RaoSelected;
					toggle.Active = active;
				}
			},
				(o, args) => 
				{
					if (_playersList==null || args.Path==null)
						return;
					var childPath= new Gtk.TreePath(args.Path);
					var path = _playersFilter.ConvertPathToChildPath(childPath);
					var player= _playersList.GetValue<PlayerInfoEx>(path, 0);
					if (player!=null)
					{
						player.RaoSelected=!player.RaoSelected;
						RaoChanged.Invoke(o, EventHandlerExtensions.EventHandlerExtensions.CreateArgs(RaoChanged,Tuple.Create(player.PlayerID,player.RaoSelected)));
					}
				}
			);
			// Same pattern again, bound to VoisKimSelected and VoisKimChanged.
			treeview1.AppendBoolColumn(_playersList, new ColumnDataCore.ColumnData{
				Name = "VOIS_KIM", DisplayName = "ВОИС КИМ", Ignored = false, Index = 3
			},(layout, cell, model, iter) =>
			{
				var toggle = cell as Gtk.CellRendererToggle;
				if (toggle!=null)
				{
					var player = model.GetValue<PlayerInfoEx>(iter,0);
					if (player==null) return;
					var active = player.VoisKimSelected;
					toggle.Active = active;
				}
			}, 
				(o, args) => 
				{
					if (_playersList==null || args.Path==null)
						return;
					var childPath= new Gtk.TreePath(args.Path);
					var path = _playersFilter.ConvertPathToChildPath(childPath);
					var player= _playersList.GetValue<PlayerInfoEx>(path, 0);
					if (player!=null)
					{
						player.VoisKimSelected=!player.VoisKimSelected;
						VoisKimChanged.Invoke(o, EventHandlerExtensions.EventHandlerExtensions.CreateArgs(VoisKimChanged,Tuple.Create(player.PlayerID,player.VoisKimSelected)));
					}
				}
			);
		}

		void AssignEventHandleres()
		{
			// Refilter re-runs the visible function on every row after each edit of the filter
			// text.
			entryPlayersFilter.Changed += (sender, args) => {
				_playersFilter.Refilter();
			};
			this.Destroyed += (sender, args) => ViewClosed(sender,args);
			// Both dates are raised before GenerationCommited, so a listener holds the current
			// picker values when the commit arrives.
			buttonOk.Clicked += (sender, args) => {
				DateFromChanged(sender,EventHandlerExtensions.EventHandlerExtensions.CreateArgs(DateFromChanged,datepickerFrom.Date));
				DateToChanged(sender,EventHandlerExtensions.EventHandlerExtensions.CreateArgs(DateToChanged,datepickerTo.Date));
				GenerationCommited(sender,args);};
			buttonCancel.Clicked += (sender, args) => GenerationCancelled(sender,args);
			// Applies to visible players only, through the Players getter, and sets flags directly
			// without raising CheckedChanged.
			toggleSelectAll.Toggled += (sender, args) => 
			{
				foreach(var player in Players)
				{
					player.Checked=toggleSelectAll.Active;
				}
			};
			// Same as select-all, for RaoSelected; no RaoChanged is raised.
			toggleRaoAll.Toggled += (sender, args) => 
			{
				foreach(var player in Players)
				{
					player.RaoSelected=toggleRaoAll.Active;
				}
			};
			// Same as select-all, for VoisKimSelected; no VoisKimChanged is raised.
			toggleVoisAll.Toggled += (sender, args) => 
			{
				foreach(var player in Players)
				{
					player.VoisKimSelected=toggleVoisAll.Active;
				}
			};
		}

		protected void OnDatepickerFromDateChanged(object sender, EventArgs e)
		{
			DateFromChanged(sender,EventHandlerExtensions.EventHandlerExtensions.CreateArgs(DateFromChanged,datepickerFrom.Date));
		}
		protected void OnDatepickerToDateChanged(object sender, EventArgs e)
		{
			DateToChanged(sender,EventHandlerExtensions.EventHandlerExtensions.CreateArgs(DateToChanged,datepickerTo.Date));
		}

		/// <summary>
		/// Each event starts with an empty delegate, so the direct invocations in this class never
		/// hit a null event when nobody has subscribed.
		/// </summary>
		public event EventHandler<EventArgs<Tuple<Guid, bool>>> CheckedChanged=delegate {};
		public event EventHandler<EventArgs<Tuple<Guid, bool>>> RaoChanged=delegate {};
		public event EventHandler<EventArgs<Tuple<Guid, bool>>> VoisKimChanged=delegate {};
		public event EventHandler<EventArgs> GenerationCommited = delegate { };
		public event EventHandler<EventArgs> GenerationCancelled = delegate { };
		public event EventHandler<EventArgs> ViewClosed = delegate { };
		public event EventHandler<EventArgs<DateTime>> DateFromChanged=delegate{};
		public event EventHandler<EventArgs<DateTime>> DateToChanged = delegate { };

		/// <summary>
		/// While generating only Cancel stays usable; EnableControls restores the opposite state. Both are
		/// handed to the GTK thread, as the presenter may call them from a background task.
		/// </summary>
		public void DisableControls ()
		{
			Gtk.Application.Invoke (delegate {
				datepickerTo.Sensitive=datepickerFrom.Sensitive=false;
				buttonOk.Sensitive=false;
				entryPlayersFilter.Sensitive=false;
				toggleRaoAll.Sensitive=toggleSelectAll.Sensitive=toggleVoisAll.Sensitive=false;
				treeview1.Sensitive=false;
				buttonCancel.Sensitive=true;
			});
		}

		public void EnableControls ()
		{
			Gtk.Application.Invoke (delegate {
				datepickerTo.Sensitive=datepickerFrom.Sensitive=true;
				buttonOk.Sensitive=true;
				entryPlayersFilter.Sensitive=true;
				toggleRaoAll.Sensitive=toggleSelectAll.Sensitive=toggleVoisAll.Sensitive=true;
				treeview1.Sensitive=true;
				buttonCancel.Sensitive=false;
			});
		}
	}
}
