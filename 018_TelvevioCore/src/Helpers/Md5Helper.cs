namespace Telvevio.Core.Helpers
{ 
	using System;
	using System.IO;
	using System.Security.Cryptography;
 
	/// <summary>
	/// Класс отвечает за расчет контрольной суммы MD5 для данных.
	/// </summary>
	public static class Md5Helper
	{
		/// <summary>
		/// Рассчитывает контрольную сумму MD5 для заданного файла
		/// </summary>
		/// <param name="filename">Имя файла</param>
		/// <returns>Контрольная сумма</returns>
		public static string CheckSum(string filename)
		{
			if (string.IsNullOrWhiteSpace(filename))
			{
				throw new ArgumentException("Не задано имя файла для подсчёта контрольноый суммы", "filename");
			}

			// A missing file raises InvalidOperationException, not FileNotFoundException.
			if (!File.Exists(filename))
			{
				throw new InvalidOperationException(string.Format("Файл '{0}' не найден", filename));
			}

			using (var md5 = MD5.Create())
			{
				// FileShare.Read lets other readers open the file while hashing.
				using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// Lower-case hex without dashes, 32 characters. FingerPrint uses upper case,
					// so the two formats do not compare equal as strings.
					return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
				}
			}
		}

		/// <summary>
		/// Рассчитывает контрольную сумму MD5 для буфера данных
		/// </summary>
		/// <param name="buffer">Буфер данных</param>
		/// <returns>Контрольная сумма</returns>
		public static string CheckSum(byte[] buffer)
		{
			using (var md5 = MD5.Create())
			{
				// Same output format as the file overload.
				return BitConverter.ToString(md5.ComputeHash(buffer)).Replace("-", "").ToLower();
			}
		}
	}
}
