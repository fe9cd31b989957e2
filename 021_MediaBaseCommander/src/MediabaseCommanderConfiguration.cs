/*
 * Stores the view's column layout through the app configuration base class, which reads and writes
 * it.
 */
using ColumnDataCore;
using Westwind.Utilities.Configuration;

namespace MediaBaseCommander
{
	internal class MediabaseCommanderConfiguration : AppConfiguration
	{
		public System.Collections.Generic.List<ColumnData> Columns = new System.Collections.Generic.List<ColumnData>();
	}
}
