/*
 * Converts a data-contract object to JSON text and back with DataContractJsonSerializer, using
 * UTF-8 in both directions, for the type given to the constructor. Any source or target type other
 * than string is left to the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace MediaBase.Core.Entities
{
	/// <summary>
	/// Преобразует объект контракта данных в строку JSON и обратно (DataContractJsonSerializer),
	/// так объект передаётся в строке запроса (например, criteria={json}).
	/// </summary>
	public class CustomTypeToJsonConverter : TypeConverter
	{
		private readonly Type _type;

		/// <summary>
		/// A constructor that takes a Type lets TypeDescriptor pass in the type the converter is
		/// attached to. Every conversion then serializes as that type, not as the runtime type of
		/// the value.
		/// </summary>
		public CustomTypeToJsonConverter(Type type)
		{
			_type = type;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var text = value as string;
			if (text == null)
				return base.ConvertFrom(context, culture, value);
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
				return new DataContractJsonSerializer(_type).ReadObject(stream);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string))
				return base.ConvertTo(context, culture, value, destinationType);
			using (var stream = new MemoryStream())
			{
				new DataContractJsonSerializer(_type).WriteObject(stream, value);
				// ToArray copies the written bytes, and they are decoded as UTF-8, the same
				// encoding ConvertFrom uses to read text back.
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}
