// Stand-in for Xwt (Application, ToolkitType) used by TorroRen.CMS (AppCMS.Main): only the GTK toolkit on top of an
// already initialised GTK# 2.
using System;

namespace Xwt
{
	public enum ToolkitType
	{
		Gtk,
		Gtk3,
		Wpf,
		XamMac,
		Cocoa
	}

	public static class Application
	{
		public static ToolkitType? Toolkit { get; private set; }

		/// <summary>Selects the toolkit the widgets are built in; this stand-in hosts widgets in GTK# 2 only.</summary>
		public static void Initialize(ToolkitType type)
		{
			if (type != ToolkitType.Gtk)
			{
				throw new NotSupportedException("Xwt stand-in supports only ToolkitType.Gtk, not " + type);
			}

			Toolkit = type;
		}
	}
}
