using System;
using Gtk;
using System.Resources;

namespace Stetic
{
	/// <summary>
	/// Utility class to get a action group
	/// </summary>
	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}

		/// <summary>
		/// Always returns null whatever name is given, so callers must handle a missing group.
		/// </summary>
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
