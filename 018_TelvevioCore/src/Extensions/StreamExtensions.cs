namespace Telvevio.Core.Extensions
{
	using System;
	using System.IO;

	/// <summary>
	/// Определяет методы расширенного контракта потока
	/// </summary>
	public static class StreamExtensions
	{
		/// <summary>
		/// Сохраняет поток в файл
		/// </summary>
		/// <param name="input">Поток</param>
		/// <param name="filename">Имя файла</param>
		public static void SaveToFile(this Stream input, string filename)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			if (string.IsNullOrWhiteSpace(filename))
			{
				throw new ArgumentException("Не задано имя файла", "filename");
			}

			// FileMode.Create overwrites an existing file. Data is read from the stream's current
			// position to its end, and the input stream stays open.
			using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				const int bufferSize = 8192;

				int count;

				byte[] buffer = new byte[bufferSize];

				// Copies in 8 KB chunks. A read that returns 0 marks the end of the stream.
				while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					fs.Write(buffer, 0, count);
				}
			}
		}
	}
}
