/*
 * Runs an executable directly, without the shell, and captures both its standard output and its
 * standard error. It returns the output once the process has exited. Error text is logged as a
 * warning and does not cause an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using TorroRen.Logging;

namespace TorroRen.Environment
{
	public static class Shell
	{
		#region Private fields

		private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region Public methods

		public static string RunShellCommand(string filename)
		{
			// Passing String.Empty leaves the Arguments property unset.
			return RunShellCommand(filename, String.Empty);
		}

		public static string RunShellCommand(string filename, string arguments)
		{
			string standardOutput;
			string standardError;
			
			#region Start shell command
			
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = filename;
			if (arguments != String.Empty)
			{
				startInfo.Arguments = arguments;
			}
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			// Stream redirection requires UseShellExecute to be false.
			startInfo.UseShellExecute = false;

			Process process = null;
			StreamReader standardOutputReader = null;
			StreamReader standardErrorReader = null;
			try
			{
				// Exceptions from starting the process propagate to the caller after the finally
				// block has run.
				process = Process.Start(startInfo);
				standardOutputReader = process.StandardOutput;
				standardErrorReader = process.StandardError;

				// Standard error is drained in the background while standard output is read, so
				// neither pipe buffer can fill up before the process exits.
				Task<string> standardErrorTask = standardErrorReader.ReadToEndAsync();
				standardOutput = standardOutputReader.ReadToEnd();
				// Result blocks until the error stream has been read to its end.
				standardError = standardErrorTask.Result;

				// The wait comes after both streams have reached end of stream, so it cannot block
				// on a full pipe.
				process.WaitForExit();
				
			}
			finally
			{
				if (process != null)
				{
					// Close releases this Process object's resources and does not terminate the
					// process.
					process.Close();
				}
				if (standardOutputReader != null)
				{
					standardOutputReader.Dispose();
				}
				if (standardErrorReader != null)
				{
					standardErrorReader.Dispose();
				}
			}
			#endregion

			#region Test for error

			// Error output made only of whitespace is ignored.
			if (standardError.Trim().Length > 0)
			{
				logger.WarnFormat("Error output while running shell command {0} : {1}", filename, standardError);
			}
			#endregion

			return standardOutput;
		}
		#endregion
	}
}
