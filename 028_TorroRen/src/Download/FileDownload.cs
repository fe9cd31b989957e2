/*
 * Holds the state of one file's download across its attempts, plus the event argument passed to
 * file-downloaded subscribers.
 */
using System;
using TorroRen.Common;

namespace TorroRen.Download
{
	internal class FileDownload : IFileDownload
	{
		#region Public properties

		public IFile File { get; private set; }
		public DateTime Created { get; private set; }
		public DateTime Started { get; set; }
		public DateTime Completed { get; set; }
		public FileDownloadPriority Priority { get; private set; }
		public FileDownloadStatus Status { get; set; }
		public long BytesDownloaded { get; set; }
		public double TransferRate { get; private set; }
		/// <summary>
		/// The manager's error handler increments this, and the retry delay grows with it.
		/// </summary>
		public int Attempts { get; set; }

		#endregion
		#region Constructors
		/// <summary>
		/// The download starts as NotStarted with zero attempts, which
		/// RequestProcessorFileDownloader.Start requires. Started and Completed stay at their
		/// defaults until the downloader sets them.
		/// </summary>
		public FileDownload(IFile file)
		{
			File = file;
			Created = DateTime.Now;
			Priority = FileDownloadPriority.Normal;
			Status = FileDownloadStatus.NotStarted;
			Attempts = 0;
		}
		#endregion
	}
	public class FileDownloadEventArgs : EventArgs
	{
		public IFile File { get; private set; }

		internal FileDownloadEventArgs(IFile file)
		{
			File = file;
		}
	}
}
