// Stand-in for Westwind.Utilities.StringSerializer (served by no registry), used by 021_MediaBaseCommander
// MediabaseCommanderSettingsModel.ToString(): the public property values of an object as one separated string.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Westwind.Utilities
{
	public static class StringSerializer
	{
		public static string SerializeObject (object objectToSerialize, string separator)
		{
			if (objectToSerialize == null)
				return string.Empty;
			var values = objectToSerialize.GetType ().GetProperties (BindingFlags.Public | BindingFlags.Instance)
				.Where (p => p.CanRead && p.GetIndexParameters ().Length == 0)
				.Select (p => ToText (p.GetValue (objectToSerialize, null), separator));
			return string.Join (separator, values);
		}

		private static string ToText (object value, string separator)
		{
			if (value == null)
				return string.Empty;
			if (value is string)
				return (string)value;
			var items = value as IEnumerable;
			if (items != null)
				return string.Join (separator, items.Cast<object> ().Select (i => ToText (i, separator)));
			return TypeDescriptor.GetConverter (value).ConvertToString (null, CultureInfo.InvariantCulture, value);
		}
	}
}
