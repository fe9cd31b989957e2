/*
 * Builds a machine identifier from hardware properties read through WMI, plus a separate MAC-based
 * value. Value joins labelled CPU, BIOS, motherboard and disk strings, hashes them with MD5
 * through GetHash, renders the digest as uppercase hex and caches it in a static field. Each
 * property lookup goes through GetIdentifier, which takes the first instance that yields a value
 * and returns an empty string when WMI fails.
 */
namespace Telvevio.Core.Helpers
{
	using System;
	using System.Management;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// Содержит методы расчёта уникальных значений рабочей станции
	/// </summary>
	public class FingerPrint
	{
		private static string _fingerPrint = string.Empty;

		#region Public Methods

		/// <summary>
		/// Возвращает значение рабочей станции на основе процессора, биос, материнской платы и жёсткого диска.
		/// </summary>
		/// <returns>Значение рабочей станции</returns>
		public static string Value()
		{
			// The hex digest is always 32 characters, so after the first call the field is never
			// empty again and later calls return the cached string without querying the hardware.
			if (string.IsNullOrEmpty(_fingerPrint))
			{
				_fingerPrint = GetHash("CPU >> " + CpuId() + "\nBIOS >> " + BiosId() + "\nBASE >> " + MotherboardId() + "\nDISK >> " + DiskId());
			}

			return _fingerPrint;
		}

		/// <summary>
		/// Возвращает значение рабочей станции на основе MAC адреса
		/// </summary>
		/// <returns>Значение рабочей станции</returns>
		public static string GetMacId()
		{
			return MacId();
		}

		#endregion

		#region Private Methods

		private static string GetHash(string s)
		{
			var sec = new MD5CryptoServiceProvider();

			var enc = new ASCIIEncoding();

			// Characters outside ASCII in the WMI strings are replaced before hashing, so such
			// values can hash alike.
			byte[] bt = enc.GetBytes(s);

			return GetHexString(sec.ComputeHash(bt));
		}

		private static string GetHexString(byte[] bt)
		{
			string s = string.Empty;

			foreach (byte t in bt)
			{
				// Each byte becomes two characters, high nibble first; values 10 to 15 map to 'A'
				// to 'F' since 65 is 'A'. Example: 0x3C gives j = 3 and i = 12, so "3C".
				int i = t & 0xF;

				int j = (t >> 4) & 0xF;

				if (j > 9)
				{
					s += ((char)(j - 10 + 65)).ToString();
				}
				else
				{
					s += j.ToString();
				}

				if (i > 9)
				{
					s += ((char)(i - 10 + 65)).ToString();
				}
				else
				{
					s += i.ToString();
				}
			}

			return s;
		}

		private static string GetIdentifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
		{
			var result = string.Empty;

			try
			{
				var managementClass = new ManagementClass(wmiClass);

				foreach (ManagementObject managementObject in managementClass.GetInstances())
				{
					// A missing flag value throws here, and the outer catch ends the search with
					// the empty result.
					if (managementObject[wmiMustBeTrue].ToString() == "True")
					{
						if (result == string.Empty)
						{
							// Only get the first one
							try
							{
								// A null property throws before the break, the inner catch
								// swallows it, and the loop tries the next instance.
								result = managementObject[wmiProperty].ToString();
								break;
							}
							catch
							{
							}
						}
					}
				}
			}
			catch
			{
			}

			return result;
		}

		private static string GetIdentifier(string wmiClass, string wmiProperty)
		{
			var result = string.Empty;

			try
			{
				var managementClass = new ManagementClass(wmiClass);

				foreach (ManagementObject managementObject in managementClass.GetInstances())
				{
					if (result == string.Empty)
					{
						try
						{
							result = managementObject[wmiProperty].ToString();
							break;
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}

			return result;
		}

		private static string CpuId()
		{
			string result = string.Empty;

			try
			{
				if (result == string.Empty)
				{
					// Falls back from ProcessorId to Name to Manufacturer, keeping the first
					// non-empty value.
					result = GetIdentifier("Win32_Processor", "ProcessorId");

					if (result == string.Empty)
					{
						result = GetIdentifier("Win32_Processor", "Name");

						if (result == string.Empty)
						{
							result = GetIdentifier("Win32_Processor", "Manufacturer");
						}
					}
				}
			}
			catch
			{
			}

			return result;
		}

		private static string BiosId()
		{
			// The two values are joined without a separator; an unreadable one adds an empty
			// string.
			return GetIdentifier("Win32_BIOS", "Manufacturer") 
				+ GetIdentifier("Win32_BIOS", "SerialNumber");
		}

		private static string DiskId()
		{
			return GetIdentifier("Win32_DiskDrive", "Model")
				+ GetIdentifier("Win32_DiskDrive", "Type")
				+ GetIdentifier("Win32_DiskDrive", "SerialNumber");
		}

		private static string MotherboardId()
		{
			return GetIdentifier("Win32_BaseBoard", "Manufacturer") 
				+ GetIdentifier("Win32_BaseBoard", "SerialNumber");
		}

		private static string VideoId()
		{
			return GetIdentifier("Win32_VideoController", "DriverVersion")
				+ GetIdentifier("Win32_VideoController", "Name");
		}

		private static string MacId()
		{
			return GetIdentifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled");
		}

		#endregion
	}
}
