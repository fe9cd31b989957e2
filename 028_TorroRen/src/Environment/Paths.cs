/*
 * Resolves the application directories from the bootstrapper on first access, creates each one if
 * it is missing and caches the value. It also builds temporary and media file URIs and finds the
 * 32-bit Program Files folder on Windows.
 */
using System;
using System.IO;

using Hyena;

using Mono.Addins;

using TorroRen.Logging;

namespace TorroRen.Environment
{
	public static class Paths
	{
		#region Fields and properties

		// Static fields

		private static string tempDirectory = null;
		/// <summary>
		/// Each cached path stays null until its property is first read.
		/// </summary>
		private static string mediaDirectory = null;
		private static string cacheDirectory = null;
		private static string logDirectory = null;
		private static string binDirectory = null;
		private static string addinDirectory = null;
		private static string etcDirectory = null;
		private static string updateDirectory = null;

		// Statis properties

		public static string RootDirectory { get { return TorroRen.Bootstrapper.Paths.RootDirectory; } }
		/// <summary>
		/// Each directory property follows the same pattern: a null or empty cache is fetched again
		/// and the directory is created. Later reads return the cached string without touching the
		/// disk.
		/// </summary>
		public static string TempDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(tempDirectory))
				{
					tempDirectory = TorroRen.Bootstrapper.Paths.TempDirectory;
					EnsureDirectory(tempDirectory);
				}
				return tempDirectory;
			}
		}
		public static string MediaDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(mediaDirectory))
				{
					mediaDirectory = TorroRen.Bootstrapper.Paths.MediaDirectory;
					EnsureDirectory(mediaDirectory);
				}
				return mediaDirectory;
			}
		}
		public static string CacheDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(cacheDirectory))
				{
					cacheDirectory = TorroRen.Bootstrapper.Paths.CacheDirectory;
					EnsureDirectory(cacheDirectory);
				}
				return cacheDirectory;
			}
		}
		public static string LogDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(logDirectory))
				{
					logDirectory = TorroRen.Bootstrapper.Paths.LogDirectory;
					EnsureDirectory(logDirectory);
				}
				return logDirectory;
			}
		}
		public static string BinaryDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(binDirectory))
				{
					binDirectory = TorroRen.Bootstrapper.Paths.BinaryDirectory;
					EnsureDirectory(binDirectory);
				}
				return binDirectory;
			}
		}
		public static string AddinDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(addinDirectory))
				{
					addinDirectory = TorroRen.Bootstrapper.Paths.AddinDirectory;
					EnsureDirectory(addinDirectory);
				}
				return addinDirectory;
			}
		}
		public static string EtcDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(etcDirectory))
				{
					etcDirectory = TorroRen.Bootstrapper.Paths.EtcDirectory;
					EnsureDirectory(etcDirectory);
				}
				return etcDirectory;
			}
		}
		public static string UpdateDirectory
		{
			get
			{
				if (String.IsNullOrEmpty(updateDirectory))
				{
					updateDirectory = TorroRen.Bootstrapper.Paths.UpdateDirectory;
					EnsureDirectory(updateDirectory);
				}
				return updateDirectory;
			}
		}

		public static string ProgramFilesX86
		{
			get
			{
				// The first branch covers a 64-bit process or a 32-bit process under WOW64, where
				// PROCESSOR_ARCHITEW6432 is set, and reads ProgramFiles(x86). On Windows the
				// second branch is taken whenever the first is not, which means a 32-bit process
				// on 32-bit Windows. Other platforms get an empty string.
				if (PlatformDetection.IsWindows && (8 == IntPtr.Size || (!String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))))
				{
					return System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
				}
				else if (PlatformDetection.IsWindows && (4 == IntPtr.Size || String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
				{
					return System.Environment.GetEnvironmentVariable("ProgramFiles");
				}
				else
				{
					return String.Empty;
				}
			}
		}
		#endregion
		#region Public methods

		public static Uri GetTempFilePath()
		{
			// Reading TempDirectory here makes sure the directory exists before Hyena picks a file
			// name inside it.
			return new Uri(Hyena.Paths.GetTempFileName(TempDirectory));
		}
		public static Uri GetMediaFilePath(string filename)
		{
			// A null filename throws NullReferenceException from the ToString call.
			return new Uri(Path.Combine(MediaDirectory, filename.ToString()));
		}
		#endregion
		#region Private methods
		private static void EnsureDirectory(string path)
		{
			// Directory.CreateDirectory also creates any missing parent directories.
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}
		#endregion
	}
}
