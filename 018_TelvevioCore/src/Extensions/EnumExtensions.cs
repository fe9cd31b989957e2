namespace Telvevio.Core.Extensions
{
	using System;
	using System.ComponentModel;
	using System.Reflection;

	using Entities;

	/// <summary>
	/// Определяет методы расширения для статических методов енумератора
	/// </summary>
	public static class EnumExtensions
	{
		/// <summary>
		/// Возвращает описание значения перечисления
		/// </summary>
		/// <param name="value">Значение перечисления</param>
		/// <returns>Описание значения перечисления</returns>
		public static string GetEnumDescription(this Enum value)
		{
			return value.GetObjectDescription();
		}

		/// <summary>
		/// Возвращает описание множества значений из перечислением
		/// </summary>
		/// <param name="value">Объект</param>
		/// <returns>Описание множества значений из перечислением</returns>
		public static string GetObjectDescription(this object value)
		{
			// A flags value prints as "Read, Write"; each name is looked up separately and the
			// descriptions are joined with ", ". Every part must be a named field of the enum.
			var split = value.ToString().Split(new[] { ',' });

			var descriptions = new string[split.Length];

			for (int i = 0; i < split.Length; i++)
			{
				var attributes = (DescriptionAttribute[])value.GetType().GetField(split[i].Trim()).GetCustomAttributes(typeof(DescriptionAttribute), false);

				descriptions[i] = attributes.Length > 0 ? attributes[0].Description : split[i].Trim();
			}

			return string.Join(", ", descriptions);
		}

		/// <summary>
		/// Creates an error of type 'TError' with a default message that was 
		/// provided within the Description attribute of the enumeration.
		/// </summary>
		/// <typeparam name="T">Тип ошибки ответа</typeparam>
		/// <param name="value">Значение перечисления</param>
		/// <returns>Результат ответа ошибки</returns>
		public static T CreateResponseError<T>(this Enum value) where T: Response
		{
			// T needs a public constructor taking (int, string). Convert.ToInt32 throws
			// OverflowException for enum values outside the int range.
			return (T)Activator.CreateInstance(typeof(T), Convert.ToInt32(value), value.GetEnumDescription());
		}
	}
}
