/*
 * Both lookups return null for every type or name.
 */
using System;
namespace Stetic
{
	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return Stetic.ActionGroups.GetActionGroup (type.FullName);
		}

		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			Gtk.ActionGroup result = null;
			return result;
		}
	}
}
