/*
 * Shows players in a GTK dialog with a checkbox column and a name column, filtered by the entry
 * text and sorted by name. Rows live in a one-column store of player objects, and a filter over
 * that store is the tree's model. Toggling a checkbox flips the object's Checked flag and raises
 * CheckedChanged with the id and new state. Destroying the dialog or pressing Cancel raises
 * ViewClosed, and OK raises RegenerationCommited.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using EventHandlerExtensions;
using System.Reflection;
using Gtk.TreeViewExtensions;
using ColumnDataCore;

namespace PlayersSelector
{
    public partial class View : Gtk.Dialog, IView
    {
        private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Column 0 holds the whole player object, and every renderer, filter and sort callback
        /// reads its fields from it.
        /// </summary>
        private readonly Gtk.ListStore _playersList = new Gtk.ListStore(typeof(SelectorPlayerInfo));
        private readonly Gtk.TreeModelFilter _playersFilter;

        private Gtk.HBox hbox1;
        private Gtk.Image image15;
        private Gtk.Entry entryFilter;
        private Gtk.ScrolledWindow GtkScrolledWindow;
        private Gtk.TreeView treePlayers;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;

        /// <summary>
        /// Starting each event with an empty delegate lets the handlers below raise it without a
        /// null check.
        /// </summary>
        public event EventHandler<EventArgs<Tuple<Guid, bool>>> CheckedChanged = delegate { };
        public event EventHandler<EventArgs> ViewClosed = delegate { };
        public event EventHandler<EventArgs> RegenerationCommited = delegate { };

        public View()
        {
            Build();
            Title = "Выберите плееры";

            // A null root makes the filter cover the whole store.
            _playersFilter = new Gtk.TreeModelFilter(_playersList, null);
            _playersFilter.VisibleFunc = (model, iter) =>
            {
                try
                {
                    var winInfo = ((model != null) && !iter.Equals(Gtk.TreeIter.Zero)) ? model.GetValue(iter, 0) as SelectorPlayerInfo : null;
                    if (winInfo == null)
                        return false;

                    // Contains is case-sensitive, so the filter "ab" shows "Cab" but not "AB". An
                    // empty filter shows every named row, and rows with no name are always hidden.
                    if (!string.IsNullOrEmpty(winInfo.Name) && winInfo.Name.Contains(entryFilter.Text))
                        return true;

                    return false;
                }
                catch (NullReferenceException exc)
                {
                    // The exception is logged and the row hidden instead of leaving the GTK
                    // callback.
                    _logger.Error(exc);
                    return false;
                }
            };

            // Sort id 1 is not a real store column; it takes effect only once the Players setter
            // selects it, and it compares names ignoring case, so "alpha" sorts before "Beta".
            _playersList.SetSortFunc(1, delegate(Gtk.TreeModel model, Gtk.TreeIter tia, Gtk.TreeIter tib)
            {
                var first = model.GetValue<SelectorPlayerInfo>(tia, 0);
                var second = model.GetValue<SelectorPlayerInfo>(tib, 0);

                // Rows without an object compare as equal rather than throwing.
                if ((first == null) || (second == null))
                    return 0;

                return string.Compare(first.Name, second.Name, StringComparison.InvariantCultureIgnoreCase);
            });

            CreateColumns();

            Destroyed += (sender, args) => ViewClosed(sender, args);
            buttonCancel.Clicked += (sender, args) => ViewClosed(sender, args);
            buttonOk.Clicked += (sender, args) => RegenerationCommited(sender, args);
        }

        public IReadOnlyList<SelectorPlayerInfo> Players
        {
            get
            {
                // Collects only the rows currently visible through the filter; returning false
                // from the callback continues the walk.
                var players = new List<SelectorPlayerInfo>();
                _playersFilter.Foreach((model, path, iter) =>
                {
                    var winInfo = model.GetValue(iter, 0) as SelectorPlayerInfo;
                    if (winInfo != null)
                        players.Add(winInfo);
                    return false;
                });
                return players;
            }
            set
            {
                // The store is refilled later on the GTK main loop, so a read made right after
                // setting may still return the old rows.
                Gtk.Application.Invoke((e, o) =>
                {
                    _playersList.Clear();
                    foreach (var player in value)
                        _playersList.AppendValues(player);

                    treePlayers.Model = _playersFilter;
                    // Sorting is turned on after the rows are appended, so the whole list is
                    // ordered by name.
                    _playersList.SetSortColumnId(1, Gtk.SortType.Ascending);
                });
            }
        }

        private void CreateColumns()
        {
            treePlayers.AppendBoolColumn(_playersList, 
                new ColumnData { Name = "Selected", DisplayName = string.Empty, Ignored = false, Index = 0}, 
                (layout, cell, model, iter) =>
                {
                    var _cell = cell as Gtk.CellRendererToggle;
                    if (_cell != null)
                    {
                        var playerInfo = model.GetValue<SelectorPlayerInfo>(iter, 0);
                        if (playerInfo == null)
                            return;

                        var isSelected = playerInfo.Checked;
                        _cell.Active = isSelected;
                    }
                }, (o, args) =>
                {
                    if ((_playersList == null) || (args.Path == null))
                        return;

                    // The event path refers to the filtered model, whose row indexes shift when
                    // rows are hidden; for example, if store row 0 is hidden, visible row 0 is
                    // store row 1, so the path must be converted before the store lookup.
                    var path = new Gtk.TreePath(args.Path);
                    var child = _playersFilter.ConvertPathToChildPath(path);
                    var playerInfo = _playersList.GetValue<SelectorPlayerInfo>(child, 0);
                    if (playerInfo != null)
                    {
                        // The flag is flipped on the shared object here, and the event then
                        // carries the new value.
                        playerInfo.Checked = !playerInfo.Checked;
                        CheckedChanged(o, EventHandlerExtensions.EventHandlerExtensions.CreateArgs(CheckedChanged, new Tuple<Guid, bool>(playerInfo.Id, playerInfo.Checked)));
                    }
                });

            treePlayers.AppendTextColumn(_playersList, "Плеер", (layout, cell, model, iter) =>
            {
                var _cell = cell as Gtk.CellRendererText;
                if (_cell != null)
                {
                    var playerInfo = model.GetValue<SelectorPlayerInfo>(iter, 0);
                    if (playerInfo == null)
                        return;
                    _cell.Text = playerInfo.Name;
                }
            }, 1);
        }

        protected void OnEntryFilterChanged(object sender, EventArgs e)
        {
            // Reruns the visibility test on every row so the list follows the new entry text.
            _playersFilter.Refilter();
        }
    }
}
