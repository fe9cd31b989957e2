using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace ColumnDataCore
{
	/// <summary>
	/// Converts a ColumnData to its JSON text and back, so that settings stores that keep list items as strings
	/// (TypeDescriptor.GetConverter(item).ConvertToString / ConvertFromString) save and load the column layout.
	/// </summary>
	public class CustomColumnDataTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom (ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo (ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo (context, destinationType);
		}

		public override object ConvertFrom (ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text == null)
				return base.ConvertFrom (context, culture, value);
			return JsonConvert.DeserializeObject<ColumnData> (text);
		}

		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return JsonConvert.SerializeObject (value);
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
