/*
 * Extension methods for a Gtk TreeView that build sortable columns and read typed values from a
 * TreeModel. Each column builder makes a TreeViewColumn with one renderer, attaches the caller's
 * cell data function and sort column id, and inserts the column at a position equal to that id.
 * Clicking a header clears every column's sort indicator and then calls SortColumn, which flips or
 * resets the store's sort order. The GetValue overloads cast the stored object to a reference type
 * and return null when the cast fails.
 */
using System;
using ColumnDataCore;

namespace Gtk.TreeViewExtensions {
    public static class TreeViewExtensions {
        /// <summary>
        /// Basic callback that sort by the selected column
        /// </summary>
        public static void SortColumn(TreeSortable store, TreeViewColumn column) {
            int sortColumnId;
            SortType order;
            // The store's current sort column and order decide what this click does.
            store.GetSortColumnId(out sortColumnId, out order);
            // Clicking the column already sorted flips its order, and any other column starts
            // ascending. For example, if the store is sorted by id 2 ascending, clicking the id-2
            // column gives descending, while clicking the id-3 column gives ascending.
            if (sortColumnId == column.SortColumnId) {
                order = ((order == SortType.Ascending) ? SortType.Descending : SortType.Ascending);
            }
            else {
                order = SortType.Ascending;
            }
            column.SortOrder = order;
            column.SortIndicator = true;
            // Only this call reorders the rows; the SortOrder and SortIndicator set above just
            // drive the header arrow.
            store.SetSortColumnId(column.SortColumnId, order);
        }

        /// <summary>
        /// Appends a toggle column, using the column data object to get the parameters,
        /// instead of splitting the parameters
        /// </summary>
        /// <param name="tree">Tree.</param>
        /// <param name="store">Store.</param>
        /// <param name="columnData">Column data.</param>
        /// <param name="func">Func.</param>
        /// <param name="toggleHandler">Toggle handler.</param>
        public static void AppendBoolColumn(
            this TreeView tree, TreeSortable store,
            ColumnData columnData,
            CellLayoutDataFunc func, ToggledHandler toggleHandler) {

            var column = new TreeViewColumn() {
                Title = columnData.DisplayName,
                Sizing = TreeViewColumnSizing.Autosize, Resizable = true, MinWidth = 50,
                Reorderable = true
            };
            var cellToggle = new CellRendererToggle();
            
            column.PackStart(cellToggle, false);
            column.SetCellDataFunc(cellToggle, func);

            // toggleHandler receives as parameters the cellToggle and the TreePath.
            // These parameters must be checked in the callback
            cellToggle.Toggled += toggleHandler;
            // The same index serves as the model column to sort by and as the insert position
            // below, so the two must line up.
            column.SortColumnId = columnData.Index;

            // Turning off every indicator first leaves only the clicked column with an arrow,
            // because SortColumn turns its own indicator back on.
            column.Clicked += delegate(object o, EventArgs e) {
                foreach (var i in tree.Columns) {
                    i.SortIndicator = false;
                }
                SortColumn(store, column);
            };

            // Ignored columns are still inserted, only hidden, so the positions of later columns
            // stay the same.
            column.Visible = !columnData.Ignored;

            tree.InsertColumn(column, columnData.Index);
        }
        
        public static void AppendTextColumn(
            this TreeView tree, TreeSortable store,
            string name, CellLayoutDataFunc func, int sortColumnId = 0) {
            var column = new TreeViewColumn() {
                Title = name,
                Sizing = TreeViewColumnSizing.Autosize, Resizable=true, MinWidth=50
            };
            var cellText = new CellRendererText();

            column.PackStart(cellText, false);
            column.SetCellDataFunc(cellText, func);
            // of the column to be ordered
            column.SortColumnId = sortColumnId;

            column.Clicked += delegate(object o, EventArgs e) {
                // hide all the columns sortIndicators
                foreach (var i in tree.Columns) {
                    i.SortIndicator = false;
                }
                SortColumn(store, column);
            };

            // The insert position reuses sortColumnId, so with the default of 0 each such column
            // is placed at the front.
            tree.InsertColumn(column, sortColumnId);
        }
        
        public static void AppendTextColumn(
            this TreeView tree, TreeSortable store,
            ColumnData columnData,
            CellLayoutDataFunc func) {
            var column = new TreeViewColumn() {
                Title = columnData.DisplayName,
                Sizing = TreeViewColumnSizing.Autosize, Resizable = true, MinWidth = 50,
                Reorderable = true
            };
            var cellText = new CellRendererText();

            column.PackStart(cellText, false);
            column.SetCellDataFunc(cellText, func);
            // of the column to be ordered
            column.SortColumnId = columnData.Index;

            column.Clicked += delegate(object o, EventArgs e) {
                // hide all the columns sortIndicators
                foreach (var i in tree.Columns) {
                    i.SortIndicator = false;
                }
                SortColumn(store, column);
            };

            column.Visible = !columnData.Ignored;

            tree.InsertColumn(column, columnData.Index);
        }
        
        // To avoid unboxing issues, and a lot of GetValue(..) methods
        public static T GetValue<T>(this TreeModel treeModel, TreeIter iter, int colNum)
            where T: class {
            try {
                // A value of the wrong type throws InvalidCastException and becomes null, and a
                // stored null casts to null as well.
                return (T)treeModel.GetValue(iter, colNum);
            }
            // Argh!!! Generic exceptions!!!
            catch (InvalidCastException) { return null; }
        }
        
        public static T GetValue<T>(this TreeModel treeModel, TreePath path, int colNum)
            where T: class {
            T obj = null;

            try {
                TreeIter iter;

                // A path with no row in the model makes GetIter return false, so null is returned
                // without reading any value.
                if (treeModel.GetIter(out iter, path))
                    obj = (T)treeModel.GetValue(iter, colNum);

                return obj;
            }
            // Argh!!! Generic exceptions!!!
            catch (InvalidCastException) { return null; }
        }
    }
}
