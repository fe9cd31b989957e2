/*
 * A settings dialog for choosing table columns, built as two alphabetically sorted single-string
 * lists: available (ignored) columns and shown columns. The Add and Remove buttons do not change
 * either list. They only raise ShownColumnAdded or ShownColumnRemoved with the selected name.
 * Entries change only through the public Add/Remove methods and the two list properties.
 * ListStoreExtensions supplies the lookup-by-value helpers behind those methods, each doing a
 * linear scan of column 0.
 */
using System;
using System.Collections.Generic;
using EventHandlerExtensions;
using Gtk;
using Gtk.TreeViewExtensions;

namespace MediaBaseCommander
{
	public partial class MediaBaseCommanderSettingsView : Dialog
	{
		private HBox hbox1;
		private VBox vbox2;
		private Label label1;
		private ScrolledWindow GtkScrolledWindow1;
		private TreeView treeIgnoredColumns;
		private VButtonBox vbuttonbox1;
		private Button buttonAddShown;
		private Button buttonRemoveShown;
		private VBox vbox3;
		private Label label2;
		private ScrolledWindow GtkScrolledWindow;
		private TreeView treeShownColumns;
		private Button buttonOk;

		/// <summary>
		/// Each store has one string column, and every lookup, sort and render here reads column 0.
		/// </summary>
		private readonly ListStore _shownColumnsStore = new ListStore(typeof(string));
		private readonly ListStore _ignoredColumnsStore = new ListStore(typeof(string));

		public MediaBaseCommanderSettingsView()
		{
			Build();

			// Renders the name into the cell; for a null or empty value it returns early and
			// leaves the renderer's Text unchanged.
			treeIgnoredColumns.AppendTextColumn(_ignoredColumnsStore,
			                                    "Доступные колонки",
			                                    (cellLayout, cell, treeModel, iter) =>
			                                    	{
			                                    		var textCell = cell as CellRendererText;
			                                    		if (textCell != null)
			                                    		{
			                                    			var columnName = treeModel.GetValue(iter, 0) as string;
			                                    			if (string.IsNullOrEmpty(columnName))
			                                    			{
			                                    				return;
			                                    			}

			                                    			textCell.Text = columnName;
			                                    		}
			                                    	});

			// Sorting ignores case under the current culture, so "album" sorts before "Artist".
			_ignoredColumnsStore.SetSortFunc(0, (model, tia, tib) =>
			                                    	{
			                                    		var a = model.GetValue(tia, 0) as string;
			                                    		var b = model.GetValue(tib, 0) as string;
			                                    		return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			                                    	});
			treeIgnoredColumns.Model = _ignoredColumnsStore;

			treeShownColumns.AppendTextColumn(_shownColumnsStore,
			                                  "Отображаемые колонки",
			                                  (cellLayout, cell, treeModel, iter) =>
			                                  	{
			                                  		var textCell = cell as CellRendererText;
			                                  		if (textCell != null)
			                                  		{
			                                  			var columnName = treeModel.GetValue(iter, 0) as string;
			                                  			if (string.IsNullOrEmpty(columnName))
			                                  			{
			                                  				return;
			                                  			}

			                                  			textCell.Text = columnName;
			                                  		}
			                                  	});

			_shownColumnsStore.SetSortFunc(0, (model, tia, tib) =>
			                                  	{
			                                  		var a = model.GetValue(tia, 0) as string;
			                                  		var b = model.GetValue(tib, 0) as string;
			                                  		return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
			                                  	});
			treeShownColumns.Model = _shownColumnsStore;

			// Sorting starts only here, when column id 0 is made the active sort key; until then
			// rows stay in append order.
			_ignoredColumnsStore.SetSortColumnId(0, SortType.Ascending);
			_shownColumnsStore.SetSortColumnId(0, SortType.Ascending);

			// OK simply destroys the dialog; no settings are collected or raised at this point.
			buttonOk.Clicked += (sender, e) => CloseView();
		}

		/// <summary>
		/// The handler is copied to a local so the null check and the call use the same delegate.
		/// Nothing happens when there is no subscriber, no selected row, or an empty name.
		/// </summary>
		protected void OnButtonRemoveShownClicked(object sender, EventArgs e)
		{
			var handlerRemoved = ShownColumnRemoved;
			if (handlerRemoved != null)
			{
				TreeIter iter;
				if (treeShownColumns.Selection.GetSelected(out iter))
				{
					var value = _shownColumnsStore.GetValue(iter, 0) as string;
					if (!string.IsNullOrEmpty(value))
					{
						handlerRemoved(sender, new EventArgs<string>(value));
					}
				}
			}
		}

		protected void OnButtonAddShownClicked(object sender, EventArgs e)
		{
			var handlerAdded = ShownColumnAdded;
			if (handlerAdded != null)
			{
				TreeIter iter;
				if (treeIgnoredColumns.Selection.GetSelected(out iter))
				{
					var value = _ignoredColumnsStore.GetValue(iter, 0) as string;
					if (!string.IsNullOrEmpty(value))
					{
						handlerAdded(sender, new EventArgs<string>(value));
					}
				}
			}
		}

		/// <summary>
		/// A name already present is ignored, and a new one is placed by the active sort rather
		/// than at the end.
		/// </summary>
		public void AddShownColumn(string column)
		{
			if (!_shownColumnsStore.ContainsValue(column))
			{
				_shownColumnsStore.AppendValues(column);
			}
		}

		/// <summary>
		/// The existence check and the removal each scan the store, and only the first equal row is
		/// removed.
		/// </summary>
		public void RemoveShownColumn(string column)
		{
			if (_shownColumnsStore.ContainsValue(column))
			{
				_shownColumnsStore.RemoveByValue(column);
			}
		}

		public void AddIgnoredColumn(string column)
		{
			if (!_ignoredColumnsStore.ContainsValue(column))
			{
				_ignoredColumnsStore.AppendValues(column);
			}
		}

		public void RemoveIgnoredColumn(string column)
		{
			if (_ignoredColumnsStore.ContainsValue(column))
			{
				_ignoredColumnsStore.RemoveByValue(column);
			}
		}

		/// <summary>
		/// The getter returns names in the store's current sorted order and skips null or empty
		/// entries.
		/// </summary>
		public List<string> IgnoredColumns
		{
			get
			{
				var values = new List<string>();
				TreeIter iter;
				if (_ignoredColumnsStore.GetIterFirst(out iter))
				{
					do
					{
						var val = _ignoredColumnsStore.GetValue(iter, 0) as string;
						if (!string.IsNullOrEmpty(val))
						{
							values.Add(val);
						}

					} while (_ignoredColumnsStore.IterNext(ref iter));
				}

				return values;
			}

			// Unlike AddIgnoredColumn, the setter does not skip duplicates, so a repeated name
			// appears twice.
			set
			{
				_ignoredColumnsStore.Clear();
				foreach (var item in value)
				{
					_ignoredColumnsStore.AppendValues(item);
				}
			}
		}

		/// <summary>
		/// Mirrors IgnoredColumns for the shown list, with the same ordering and duplicate
		/// behaviour.
		/// </summary>
		public List<string> ShownColumns
		{
			get
			{
				var values = new List<string>();
				TreeIter iter;
				if (_shownColumnsStore.GetIterFirst(out iter))
				{
					do
					{
						var val = _shownColumnsStore.GetValue(iter, 0) as string;
						if (!string.IsNullOrEmpty(val))
						{
							values.Add(val);
						}

					} while (_shownColumnsStore.IterNext(ref iter));
				}

				return values;
			}

			set
			{
				_shownColumnsStore.Clear();
				foreach (var item in value)
				{
					_shownColumnsStore.AppendValues(item);
				}
			}
		}
		/// <summary>
		/// Both events carry the column name taken from the row selected when the button was
		/// pressed.
		/// </summary>
		public event EventHandler<EventArgs<string>> ShownColumnAdded;
		public event EventHandler<EventArgs<string>> ShownColumnRemoved;

		public void CloseView()
		{
			Destroy();
		}

		public void ShowView()
		{
			ShowAll();
		}
	}

	/// <summary>
	/// Every helper matches only on column 0. Foreach stops at the first match because the callback
	/// returns true.
	/// </summary>
	public static class ListStoreExtensions
	{
		/// <summary>
		/// A row matches only if its value is of type T and equal by the default comparer. For
		/// strings this is case-sensitive, so "title" does not match "Title".
		/// </summary>
		public static bool ContainsValue<T>(this ListStore list, T value)
		{
			var itemFound = false;
			list.Foreach((model, path, iter) =>
			             	{
			             		var val = model.GetValue(iter, 0);
			             		if (val is T && EqualityComparer<T>.Default.Equals((T) val, value))
			             		{
			             			itemFound = true;
			             			return true;
			             		}

			             		return false;
			             	});

			return itemFound;
		}

		/// <summary>
		/// Returns the stored equal value, or default(T) when nothing matches, which is null for
		/// strings.
		/// </summary>
		public static T GetValue<T>(this ListStore list, T value)
		{
			T item = default(T);
			list.Foreach((model, path, iter) =>
			             	{
			             		var val = model.GetValue(iter, 0);
			             		if (val is T && EqualityComparer<T>.Default.Equals((T) val, value))
			             		{
			             			item = (T)val;
			             			return true;
			             		}

			             		return false;
			             	});

			return item;
		}

		/// <summary>
		/// Returns TreeIter.Zero when no row matches, so callers compare against it before using
		/// the result.
		/// </summary>
		public static TreeIter GetIterByValue<T>(this ListStore list, T value)
		{
			var item = TreeIter.Zero;
			list.Foreach((model, path, iter) =>
			             	{
			             		var val = model.GetValue(iter, 0);
			             		if (val is T && EqualityComparer<T>.Default.Equals((T) val, value))
			             		{
			             			item = iter;
			             			return true;
			             		}

			             		return false;
			             	});

			return item;
		}

		/// <summary>
		/// The matching iter is only recorded during the walk, and removal happens after Foreach
		/// returns, so the store is not changed while it is being iterated.
		/// </summary>
		public static void RemoveByValue<T>(this ListStore list, T value)
		{
			TreeIter item = TreeIter.Zero;
			list.Foreach((model, path, iter) =>
			             	{
			             		var val = model.GetValue(iter, 0);
			             		if (val is T && EqualityComparer<T>.Default.Equals((T) val, value))
			             		{
			             			item = iter;
			             			return true;
			             		}

			             		return false;
			             	});

			// TreeIter.Zero means no match was found, so an absent value leaves the store
			// unchanged.
			if (!item.Equals(TreeIter.Zero))
			{
				list.Remove(ref item);
			}
		}
	}
}
