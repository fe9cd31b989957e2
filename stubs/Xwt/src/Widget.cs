// Stand-in for Xwt.Widget used by TorroRen.CMS (DatePicker, ComboBox hosted in GTK): every widget wraps a native
// GTK# 2 widget that GtkEngine.GetNativeWidget hands out.
using System;

namespace Xwt
{
	public enum Key
	{
		Return,
		Escape,
		Tab,
		Up,
		Down,
		Other
	}

	public class KeyEventArgs : EventArgs
	{
		public KeyEventArgs(Key key)
		{
			Key = key;
		}

		public Key Key { get; private set; }

		public bool Handled { get; set; }
	}

	public abstract class Widget : Xwt.Backends.IWidgetBackend
	{
		protected Widget(Gtk.Widget native)
		{
			NativeWidget = native;
			native.AddEvents((int)Gdk.EventMask.KeyPressMask);
			native.KeyPressEvent += OnNativeKeyPress;
		}

		internal Gtk.Widget NativeWidget { get; private set; }

		object Xwt.Backends.IWidgetBackend.NativeWidget => NativeWidget;

		public event EventHandler<KeyEventArgs> KeyPressed;

		[GLib.ConnectBefore]
		private void OnNativeKeyPress(object o, Gtk.KeyPressEventArgs args)
		{
			var handler = KeyPressed;
			if (handler == null)
			{
				return;
			}

			var e = new KeyEventArgs(Map(args.Event.Key));
			handler(this, e);
			args.RetVal = e.Handled;
		}

		private static Key Map(Gdk.Key key)
		{
			switch (key)
			{
				case Gdk.Key.Return:
				case Gdk.Key.KP_Enter:
					return Key.Return;
				case Gdk.Key.Escape:
					return Key.Escape;
				case Gdk.Key.Tab:
					return Key.Tab;
				case Gdk.Key.Up:
					return Key.Up;
				case Gdk.Key.Down:
					return Key.Down;
				default:
					return Key.Other;
			}
		}
	}
}

namespace Xwt.Backends
{
	/// <summary>What the toolkit engine needs from a widget: the toolkit's own widget.</summary>
	public interface IWidgetBackend
	{
		object NativeWidget { get; }
	}
}

namespace Xwt.GtkBackend
{
	/// <summary>Gives the GTK# 2 widget behind an Xwt widget so it can be packed into GTK containers.</summary>
	public class GtkEngine
	{
		public object GetNativeWidget(Xwt.Widget w)
		{
			return ((Xwt.Backends.IWidgetBackend)w).NativeWidget;
		}
	}
}
