// Stand-in for the Xwt ComboBox, ListStore, DataField and cell views used by TorroRen.CMS (Filters/FilterWidget):
// a GTK# 2 ComboBox over a Gtk.ListStore.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xwt
{
	public interface IDataField
	{
		Type FieldType { get; }

		int Index { get; set; }
	}

	public interface IDataField<T> : IDataField
	{
	}

	public class DataField<T> : IDataField<T>
	{
		public DataField()
		{
			Index = -1;
		}

		public Type FieldType => typeof(T);

		public int Index { get; set; }
	}

	public class ListStore
	{
		public ListStore(params IDataField[] fields)
		{
			var types = new Type[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				fields[i].Index = i;
				types[i] = fields[i].FieldType == typeof(Drawing.Image) ? typeof(Gdk.Pixbuf) : fields[i].FieldType;
			}

			Store = new Gtk.ListStore(types);
		}

		internal Gtk.ListStore Store { get; private set; }

		public int RowCount => Store.IterNChildren();

		public int AddRow()
		{
			Store.Append();
			return Store.IterNChildren() - 1;
		}

		public void SetValue<T>(int row, IDataField<T> column, T value)
		{
			Gtk.TreeIter iter;
			if (!Store.IterNthChild(out iter, row))
			{
				throw new ArgumentOutOfRangeException(nameof(row));
			}

			object stored = value is Drawing.Image ? (object)(value as Drawing.Image).Pixbuf : value;
			Store.SetValue(iter, column.Index, stored);
		}

		public T GetValue<T>(int row, IDataField<T> column)
		{
			Gtk.TreeIter iter;
			if (!Store.IterNthChild(out iter, row))
			{
				throw new ArgumentOutOfRangeException(nameof(row));
			}

			object value = Store.GetValue(iter, column.Index);
			if (typeof(T) == typeof(Drawing.Image))
			{
				return value == null ? default(T) : (T)(object)new Drawing.Image((Gdk.Pixbuf)value);
			}

			return (T)value;
		}
	}

	public abstract class CellView
	{
		internal abstract void Pack(Gtk.CellLayout layout);
	}

	public class TextCellView : CellView
	{
		private readonly IDataField<string> _field;

		public TextCellView(IDataField<string> field)
		{
			_field = field;
		}

		internal override void Pack(Gtk.CellLayout layout)
		{
			var cell = new Gtk.CellRendererText();
			layout.PackStart(cell, true);
			layout.AddAttribute(cell, "text", _field.Index);
		}
	}

	public class ImageCellView : CellView
	{
		private readonly IDataField<Drawing.Image> _field;

		public ImageCellView(IDataField<Drawing.Image> field)
		{
			_field = field;
		}

		internal override void Pack(Gtk.CellLayout layout)
		{
			var cell = new Gtk.CellRendererPixbuf();
			layout.PackStart(cell, false);
			layout.AddAttribute(cell, "pixbuf", _field.Index);
		}
	}

	public class ComboBox : Widget
	{
		private readonly Gtk.ComboBox _combo;
		private ListStore _itemsSource;

		public ComboBox() : this(new Gtk.ComboBox())
		{
		}

		private ComboBox(Gtk.ComboBox combo) : base(combo)
		{
			_combo = combo;
			Views = new CellViewCollection(_combo);
			_combo.Changed += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
			_combo.Show();
		}

		public event EventHandler SelectionChanged;

		/// <summary>
		/// Xwt types this as IListDataSource; this stub takes only its own ListStore, whose GTK
		/// store becomes the combo's model.
		/// </summary>
		public ListStore ItemsSource
		{
			get { return _itemsSource; }
			set
			{
				_itemsSource = value;
				_combo.Model = value?.Store;
			}
		}

		public Collection<CellView> Views { get; private set; }

		public int SelectedIndex
		{
			get { return _combo.Active; }
			set { _combo.Active = value; }
		}

		private class CellViewCollection : Collection<CellView>
		{
			private readonly Gtk.ComboBox _combo;

			public CellViewCollection(Gtk.ComboBox combo)
			{
				_combo = combo;
			}

			protected override void InsertItem(int index, CellView item)
			{
				base.InsertItem(index, item);
				item.Pack(_combo);
			}
		}
	}
}
