/*
 * Describes one column by internal name, display name, position and an ignore flag; it is
 * serializable and converted through CustomColumnDataTypeConverter.
 */
using System;
using System.ComponentModel;

namespace ColumnDataCore
{
    [Serializable]
    [TypeConverter(typeof(CustomColumnDataTypeConverter))]
    public class ColumnData
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int Index { get; set; }
        public bool Ignored { get; set; }

        /// <summary>
        /// True only when both names are null or empty; index and ignore flag are not checked, so a
        /// new instance counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return String.IsNullOrEmpty(Name) && String.IsNullOrEmpty(DisplayName);
        }

        public ColumnData()
        {
            Name = String.Empty;
            DisplayName = String.Empty;
            Index = -1;
            Ignored = false;
        }
    }
}
