namespace Telvevio.Core.Extensions
{
	using System.Collections.Generic;

	/// <summary>
	/// Определяет методы расширения для обработки элементов словаря
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Возвращает значение ключа из словаря, создавая и добавляя его при отсутствии
		/// </summary>
		/// <typeparam name="TKey">Тип ключа элемента словаря</typeparam>
		/// <typeparam name="TValue">Тип значения элемента словаря</typeparam>
		/// <param name="dictionary">Словарь</param>
		/// <param name="key">Ключа элемента словаря</param>
		/// <param name="createMethod">Метод создания нового элемента словаря</param>
		public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, System.Func<TValue> createMethod)
		{
			TValue value;

			// There is no null check; a null dictionary throws on this call. createMethod runs
			// only on a miss.
			if (!dictionary.TryGetValue(key, out value))
			{
				value = createMethod();
				// If createMethod throws, nothing is added. If createMethod itself adds the key,
				// Add throws ArgumentException.
				dictionary.Add(key, value);
			}

			return value;
		}

		/// <summary>
		/// Возвращает значение ключа из словаря
		/// </summary>
		/// <typeparam name="TKey">Тип ключа элемента словаря</typeparam>
		/// <typeparam name="T">Тип значения элемента словаря</typeparam>
		/// <param name="dictionary">Словарь</param>
		/// <param name="key">Ключ элемента словаря</param>
		/// <param name="defaultValue">Значение элемента словаря по умолчанию</param>
		/// <returns>Значение ключа из словаря</returns>
		public static T GetValueOrDefault<TKey, T>(this IDictionary<TKey, T> dictionary, TKey key, T defaultValue = default(T))
		{
			T value;

			if (!dictionary.TryGetValue(key, out value))
			{
				// defaultValue is returned only for missing keys. A stored default value is
				// returned as is.
				return defaultValue;
			}

			return value;
		}
	}
}
