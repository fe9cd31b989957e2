/*
 * Resolves action groups by a type's full name or by a plain name; both lookups return null.
 */
namespace Stetic {
	using System;
	using Gtk;
	using Gdk;

	class ActionGroups {
		public static ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
