/*
 * Offers the node filters as an Xwt combo box of icon-and-caption rows and reports the chosen
 * IFilter through Changed. Rows and the _filters array are matched purely by index, so the eight
 * rows must stay in the same order as the eight filters. The wrapper converts implicitly to a Gtk
 * widget so it can be packed straight into Gtk containers.
 */
namespace TorroRen.CMS.Filters {
    using Xwt;
    using Xwt.Backends;
    using Xwt.GtkBackend;
    using Xwt.Drawing;
    using System;

    /// <summary>
    /// Carries the IFilter picked in the combo to Changed subscribers.
    /// </summary>
    class FilterEventArgs: EventArgs {
		public readonly IFilter Filter;

		public FilterEventArgs(IFilter filter) {
			this.Filter = filter;
		}
	}
	
	class FilterWidget {
		public event EventHandler<FilterEventArgs> Changed;

		/// <summary>
		/// Each conversion asks a new GtkEngine for the native widget behind the same combo box.
		/// </summary>
		public static implicit operator Gtk.Widget(FilterWidget filterWidget) {
			return (Gtk.Widget) new GtkEngine().GetNativeWidget(filterWidget._cbox);
		}

		/// <summary>
		/// Order matters: the filter at index i here serves row i of the store built in the
		/// constructor.
		/// </summary>
		private readonly IFilter[] _filters =
		{
			new AllFilter(),
			new OkFilter(), 
			new WarningFilter(), 
			new ErrorFilter(),
			new PlaylistExpiringFilter(),
			new PlaylistExpiredFilter(),
			new LicenseExpiringFilter(),
			new LicenseExpiredFilter()
		};
		
		private readonly ComboBox _cbox;

		public FilterWidget() {
			var imageDataField = new DataField<Image>();
			var textDataField = new DataField<string>();

			this._cbox = new ComboBox();

			// Store columns are text then image. The first row sets no image, so it shows only its
			// caption.
			var store = new ListStore(textDataField, imageDataField);
			this._cbox.ItemsSource = store;
		    int row = store.AddRow();
		    store.SetValue(row, textDataField, "Все");
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "На связи");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.status-ok.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Нет связи > 10 мин");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.status-warning.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Нет связи > 1 дня");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.status-error.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Завершение < 7 дней");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.playlist-expiring-warning-24.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Завершен");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.playlist-expired-24.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Окончание < 7 дней");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.license-expire--warning-24.png").WithSize(16, 16)
            );
		    row = store.AddRow();
		    store.SetValue(row, textDataField, "Завершена");
		    store.SetValue(
                row, 
                imageDataField, 
                Image.FromResource("TorroRen.CMS.license-expired-24.png").WithSize(16, 16)
            );
		    // The image view is added before the text view, so the icon sits to the left of the
		    // caption.
		    this._cbox.Views.Add(new ImageCellView(imageDataField));
			this._cbox.Views.Add(new TextCellView(textDataField));
			// Selecting row 0 before subscribing means the initial selection raises no Changed
			// event.
			this._cbox.SelectedIndex = 0;
			this._cbox.SelectionChanged += this.CboxOnSelectionChanged;
		}

		private void CboxOnSelectionChanged(object sender, EventArgs eventArgs) {
			int selectedIndex = this._cbox.SelectedIndex;
			// Example: picking the third row, index 2, passes a WarningFilter to subscribers.
			var e = new FilterEventArgs(this._filters[selectedIndex]);

			this.Changed?.Invoke(this, e);
		}
	}
}
