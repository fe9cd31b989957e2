using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ColumnDataCore
{
	/// <summary>
	/// Converts a ColumnData to its JSON text and back, so that settings stores that keep list items as strings
	/// (TypeDescriptor.GetConverter(item).ConvertToString / ConvertFromString) save and load the column layout.
	/// </summary>
	public class CustomColumnDataTypeConverter : TypeConverter
	{
		// ColumnData carries this converter, so Json.NET would call it again for the object itself; the resolver
		// makes Json.NET write and read its properties instead.
		private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new PropertiesContractResolver () };

		private class PropertiesContractResolver : DefaultContractResolver
		{
			protected override JsonContract CreateContract (Type objectType)
			{
				return objectType == typeof(ColumnData) ? CreateObjectContract (objectType) : base.CreateContract (objectType);
			}
		}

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
			return JsonConvert.DeserializeObject<ColumnData> (text, Settings);
		}

		public override object ConvertTo (ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return JsonConvert.SerializeObject (value, Settings);
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
}
