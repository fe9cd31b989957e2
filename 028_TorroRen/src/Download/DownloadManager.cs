/*
 * Queues file downloads and runs each one on its own thread, with concurrency capped by two
 * process-wide semaphores. DownloadFile adds a new FileDownload unless that file ID is already
 * pending, active or failed. EnqueueFileDownloader starts the queue thread when none is running.
 * ProcessDownloadQueue takes a semaphoreThread slot, loads a downloader, wires its events and
 * starts a thread running DoDownload; DoDownload takes a semaphore slot, records the download as
 * active and calls Start. The finish, stop and error handlers remove the active entry and release
 * both slots. Errors also park the download in failedDownloads and schedule RetryFailedDownload
 * after a growing delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;

using Agatha.Common;

using TorroRen.Addins;
using TorroRen.Common;
using TorroRen.Kernel;
using TorroRen.Logging;
using TorroRen.RateLimiters;
using TorroRen.ServiceStack;
using TorroRen.Utils;
using System.Reflection;
using TorroRen.IO;

using FileListDictionary = System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.IList<System.Guid>>;

namespace TorroRen.Download
{
	internal class DownloadManager : IDownloadManager, IDisposable
	{
		#region Private fields
		private static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Set only by Close and never reset. DoDownload checks it before each semaphore wait and
		/// returns without starting once it is true.
		/// </summary>
		private bool stopping;
		/// <summary>
		/// The single queue-processing thread. EnqueueFileDownloader replaces it when it is null or
		/// has exited.
		/// </summary>
		private volatile Thread threadDownloadQueue;
		#endregion

		#region Events

		public event OnFileDownloadedHandler OnFileDownloaded;
		#endregion

		#region Private / Internal properties

		private int MaxSimultaneousDownload
		{
			get
			{
				// Configuration is read again on every access, with "2" as the default.
				// Convert.ToInt32 throws if the value is not numeric.
				return Convert.ToInt32(ServiceManager.ConfigurationService.GetValue("TorroRen.Download", "DownloadService.MaxSimultaneousDownloads", "2"));
			}
		}

		/// <summary>
		/// Verifies if the download of File "fileID" already exists inside <see cref="pendingDownloads"/>,<see cref="activeDownloads"/> or <see cref="failedDownloads"/>.
		/// </summary>
		/// <param name="fileID">the ID of the file</param>
		/// <returns>True if download already exists</returns>
		private bool DownloadExists(Guid fileID)
		{
			// C# locks are reentrant, so DownloadFile and CancelDownload can call this while
			// already holding mutex. The file IDs from all three collections are flattened into
			// one sequence and searched for fileID.
			lock (mutex)
			{
				return new List<IEnumerable<Guid>>() 
				{
					pendingDownloads.Select(pd => pd.File.FileID),
					activeDownloads.Keys.Select(ad => ad.File.FileID),
					failedDownloads.Select(fd => fd.File.FileID)
				}.SelectMany(c => c).Contains(fileID);
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// A FIFO of downloads waiting for a thread slot.
		/// </summary>
		private Queue<IFileDownload> pendingDownloads = new Queue<IFileDownload>();
		/// <summary>
		/// FileDownload does not override Equals, so keys compare by object reference, not by file
		/// ID.
		/// </summary>
		private Dictionary<IFileDownload, IFileDownloader> activeDownloads = new Dictionary<IFileDownload, IFileDownloader>();
		/// <summary>
		/// Downloads that raised an error and are waiting for their scheduled retry. Their presence
		/// here also keeps DownloadExists true.
		/// </summary>
		private List<IFileDownload> failedDownloads = new List<IFileDownload>();

		/// <summary>
		/// Mutex to control access to our queues
		/// </summary>
		private readonly object mutex = new object();

		/// <summary>
		/// These semaphores are static, so all DownloadManager instances share them. The first
		/// constructor sizes them from the configuration value at that moment. With the default of
		/// 2, two downloads run at once and up to four downloads can be dispatched to threads.
		/// </summary>
		private static Semaphore semaphore = null;
		private static Semaphore semaphoreThread = null;
		#endregion

		/// <summary>
		/// Sets up the file downloader concurrency limits
		/// </summary>
		public DownloadManager()
		{
			// Setup our semaphore that dictates how many files can be concurrently downloaded
			if (semaphore == null)
				semaphore = new Semaphore(MaxSimultaneousDownload, MaxSimultaneousDownload);
			if (semaphoreThread == null)
				semaphoreThread = new Semaphore(MaxSimultaneousDownload * 2, MaxSimultaneousDownload * 2);
		}

		#region Main Download Manager methods
		/// <summary>
		/// This is the scheduler callback. It acts only if the download is still in
		/// failedDownloads, so a CancelDownload in the meantime turns the retry into a no-op.
		/// </summary>
		private void RetryFailedDownload(KernelJob retryJob, IFileDownload fileDownload)
		{
			lock (mutex)
			{
				if (failedDownloads.Contains(fileDownload))
				{
					// Resetting the status is required because
					// RequestProcessorFileDownloader.Start throws unless the status is NotStarted.
					// Zeroing the byte count makes the temp-file write offset restart at 0.
					fileDownload.Status = FileDownloadStatus.NotStarted;
					fileDownload.BytesDownloaded = 0;
					EnqueueFileDownloader(fileDownload);
					failedDownloads.Remove(fileDownload);
				}
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Clears the pending queue, asks active downloaders to stop, and waits for the queue
		/// thread. The wait happens after releasing mutex.
		/// </summary>
		public void Close()
		{
			// The flag is set before taking mutex so that DoDownload threads polling the semaphore
			// return on their next one-second check.
			stopping = true;
			lock (mutex)
			{
				#region Empty the download queues

				if (pendingDownloads.Any())
				{
					pendingDownloads.Clear();
				}
				if (activeDownloads.Any())
				{
					// For RequestProcessorFileDownloader, Stop only sets a flag that its chunk
					// loop checks. The downloads therefore end later and raise OnStopped, which
					// removes them from activeDownloads.
					activeDownloads.Values.ForEach(d => d.Stop());
				}
				#endregion
			}
			// The join happens outside the lock because the queue thread takes mutex on every
			// iteration. That thread can still be inside its one-minute semaphore wait.
			if (threadDownloadQueue != null)
			{
				threadDownloadQueue.Join();
			}
		}

		public void DownloadFile(IFile file)
		{
			lock (mutex)
			{
				// A file already pending, active or awaiting retry is ignored without notice.
				if (DownloadExists(file.FileID))
                {
					return;
				}
				
                EnqueueFileDownloader(new FileDownload(file));
			}
		}

		/// <summary>
		/// Cancels the Download of File "file" from the respective queues
		/// </summary>
		/// <param name="file">the corresponsing file</param>
		public void CancelDownload(IFile file)
		{
			lock (mutex)
			{
				if (DownloadExists(file.FileID))
				{
					#region Remove from Download Queue
					// Creating new Download Queue without the files inside "file" off.
					Queue<IFileDownload> newDownloadQueue = new Queue<IFileDownload>();
					// Queue has no remove-by-item, so it is drained into a new queue. Other
					// entries keep their order.
					while (pendingDownloads.Count > 0)
					{
						IFileDownload iFileDownload = pendingDownloads.Dequeue();
						if (iFileDownload.File.FileID != file.FileID)
						{
							newDownloadQueue.Enqueue(iFileDownload);
						}
					}
					pendingDownloads.Clear();
					pendingDownloads = newDownloadQueue;
					#endregion

					#region Remove from Active Downloads
					// Cancel all downloads that are associated with this file ID
					activeDownloads.Values.Where(ad => ad.FileDownload.File.FileID == file.FileID).ForEach(ad =>
					{
						// Stopped downloads leave activeDownloads later, when their OnStopped
						// handler runs.
						ad.Stop();
					});
					#endregion

					#region Remove from Failed Downloads
					// Removing these entries makes any retry already scheduled for them do
					// nothing.
					failedDownloads.RemoveAll(fd => fd.File.FileID == file.FileID);
					#endregion
				}
			}
		}

		private void EnqueueFileDownloader(IFileDownload download)
		{
			// Both callers, DownloadFile and RetryFailedDownload, already hold mutex; the
			// reentrant lock lets them call this.
			lock (mutex)
			{
				pendingDownloads.Enqueue(download);
				// A new queue thread is created only when none exists or the previous one has
				// exited.
				if (threadDownloadQueue == null || !threadDownloadQueue.IsAlive)
				{
					threadDownloadQueue = new Thread(ts => Threading.ThreadStart(new Action(ProcessDownloadQueue)));
					threadDownloadQueue.Name = "threadDownloadQueue";
					threadDownloadQueue.Start();
				}
			}
		}

		private void ProcessDownloadQueue()
		{
			int total;
			lock (mutex)
			{
				// The count is read under mutex. The loop ends when a re-read finds the queue
				// empty.
				total = pendingDownloads.Count;
			}
			while (total > 0)
			{
				logger.DebugFormat("{0} pending downloads", total);
				// The wait for a dispatch slot lasts at most one minute. On timeout the count is
				// read again and the loop waits again.
				if (semaphoreThread.WaitOne(TimeSpan.FromMinutes(1)))
				{
					logger.Debug("ProcessDownloadQueue - got semaphore");
					IFileDownload download;
					lock (mutex)
					{
						// The queue can empty between the count read and this point, for example
						// through Close or CancelDownload. The slot just taken is then released
						// and total is set to 0, which ends the loop.
						if (pendingDownloads.Count == 0)
						{
							semaphoreThread.Release();
							total = 0;
							continue;
						}
						download = pendingDownloads.Dequeue();
					}
					IFileDownloader downloader = ExtensionLoader.LoadExtension<IFileDownloader>("/TorroRen/DownloadService/FileDownloader", typeof(RequestProcessorFileDownloader), download);

					// The manager's handlers are subscribed before the download thread exists, so
					// no event can fire unobserved. They also run before the slot-releasing
					// handlers that DoDownload adds later.
					downloader.OnStarted += downloader_OnStarted;
					downloader.OnProgressChanged += downloader_OnProgressChanged;
					downloader.OnError += downloader_OnError;
					downloader.OnFinished += downloader_OnFinished;
					downloader.OnStopped += downloader_OnStopped;

					// The semaphoreThread slot taken above is released only by this download's
					// finish, stop or error handler, or by DoDownload's skip path.
					Thread t = new Thread(new ParameterizedThreadStart(ts =>
					{
						Threading.ThreadStart<IFileDownloader>(DoDownload, downloader);
					}))
					{
						Name = String.Format("threadDownload [{0}]", downloader.FileDownload.File.FileID)
					};
					t.Start();
				}
				lock (mutex)
				{
					total = pendingDownloads.Count;
				}
			}
		}

		/// <summary>
		/// The loop polls the download semaphore in one-second steps so that a Close is noticed.
		/// Once a slot is obtained, the finally block ends the loop, so each thread makes exactly
		/// one attempt. For RequestProcessorFileDownloader, Start blocks this thread until the
		/// transfer ends.
		/// </summary>
		private void DoDownload(IFileDownloader downloader)
		{
			bool flagEnd = false;
			while (flagEnd == false)
			{
				if (stopping)
				{
					return;
				}
				if (semaphore.WaitOne(TimeSpan.FromSeconds(1)))
				{
					try
					{
						bool cancelled = false;
						lock (mutex)
						{
							cancelled = downloader.Cancelled;
							if (!cancelled)
							{
								#region Don't download anything if it's already downloading
								// A download object that is already active is skipped. Cancel is
								// legal here because this downloader has not started yet.
								if (activeDownloads.ContainsKey(downloader.FileDownload))
								{
									logger.Debug("skip dup download");
									downloader.Cancel();
									cancelled = true;
								}
								#endregion
								else
								{
									activeDownloads.Add(downloader.FileDownload, downloader);
								}
							}
						}
						if (!cancelled)
						{
							// These handlers run after the manager's handlers, so the active entry
							// is removed and any retry is scheduled before the slots are freed. A
							// SemaphoreFullException on the error path is logged and swallowed.
							downloader.OnError += delegate(IFileDownload d, Exception ex)
							{
								logger.Debug("downloader error", ex);
								try
								{
									semaphore.Release();
								}
								catch (SemaphoreFullException e)
								{
									logger.Debug("semaphore underrun", e);
								}
								try
								{
									semaphoreThread.Release();
								}
								catch (SemaphoreFullException e)
								{
									logger.Debug("semaphoreThread underrun", e);
								}
							};
							downloader.OnFinished += delegate(IFileDownload d)
							{
								semaphore.Release();
								semaphoreThread.Release();
							};
							downloader.OnStopped += delegate(IFileDownload d)
							{
								semaphore.Release();
								semaphoreThread.Release();
							};
							downloader.Start();
						}
						else
						{
							// A skipped downloader raises no event, so both slots are released
							// here.
							semaphore.Release();
							semaphoreThread.Release();
						}
					}
					finally
					{
						flagEnd = true;
					}
				}
			}
		}
		
		private void RemoveFromActiveDownloads(IFileDownload download)
		{
			// The handlers call this from download threads, so it takes mutex.
			lock (mutex)
			{
				if (activeDownloads.ContainsKey(download))
					activeDownloads.Remove(download);
			}
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Fired by IFileDownloader
		/// </summary>
		/// <param name="download"></param>
		private void downloader_OnStarted(IFileDownload download)
		{
			logger.InfoFormat("Download started [{0}]", download.File.FileID);
		}

		/// <summary>
		/// Fired by IFileDownloader
		/// </summary>
		/// <param name="download"></param>
		private void downloader_OnStopped(IFileDownload download)
		{
			// Downloaded bytes are added to the network statistics on stop, finish and error
			// alike.
			ServiceManager.NetworkStatService.AddValue(download.BytesDownloaded);
			RemoveFromActiveDownloads(download);
			logger.InfoFormat("Download stopped [{0}]", download.File.FileID);
		}

		/// <summary>
		/// Fired by IFileDownloader
		/// </summary>
		/// <param name="download"></param>
		private void downloader_OnFinished(IFileDownload download)
		{
			ServiceManager.NetworkStatService.AddValue(download.BytesDownloaded);
			RemoveFromActiveDownloads(download);
			Guid urn;
			// If URN is not a GUID, TryParse leaves urn at its default value and logging continues
			// anyway.
			Guid.TryParse(download.File.URN, out urn);
			// Whole kilobytes are divided by the duration rounded to seconds, with a minimum of 1
			// second. For example, 5,242,880 bytes over 10 s gives 5120 / 10 = 512. A 0.4 s
			// transfer rounds to 0 s and counts as 1 s.
			logger.InfoFormat("Download finished (avg. [{0}]Kb/s) [{1}]",
				(int)((download.BytesDownloaded / 1024) / Math.Max(1d, Math.Round((download.Completed - download.Started).TotalSeconds, 0))),
				download.File.FileID);
			if (ServiceManager.EventLogService != null)
			{
				ServiceManager.EventLogService.WriteEntry(DownloadService.EventSourceID, TorroRen.EventLog.Log.Generic, TorroRen.EventLogEnum.Level.Audit, 90210, urn.ToString(), null);
			}

			// Subscribers are notified last, on the download thread, after the download has left
			// activeDownloads.
			RaiseOnFileDownloaded(download.File);
		}

		/// <summary>
		/// Fired by IFileDownloader
		/// </summary>
		/// <param name="download"></param>
		private void downloader_OnError(IFileDownload download, Exception error)
		{
			RemoveFromActiveDownloads(download);
			Guid urn;
			Guid.TryParse( download.File.URN, out urn );
			// Attempts is incremented before the delay is computed, so the first failure already
			// counts as one attempt.
			download.Attempts++;
			string message = String.Format("Error downloading [{0}]", download.File.FileID);
			logger.Error(message, error);
			if (ServiceManager.EventLogService != null)
			{
				ServiceManager.EventLogService.WriteEntry(DownloadService.EventSourceID, TorroRen.EventLog.Log.Generic, TorroRen.EventLogEnum.Level.Error, 90210, urn.ToString(), error);
			}
			ServiceManager.NetworkStatService.AddValue(download.BytesDownloaded);
			lock (mutex)
			{
				// Adding the download here lets RetryFailedDownload find it and stops DownloadFile
				// from queueing the same file again.
				failedDownloads.Add(download);

				// The delay is attempts × 180 seconds, capped at 3600. The first failure waits 180
				// s, the second 360 s, and the 20th and later attempts wait 3600 s.
				int i = download.Attempts * 3 * 60;

				// Asynchroniously enqueue the failed download
				DateTime runAt = DateTime.Now.AddSeconds(i > 3600 ? 3600 : i);
				KernelJob<IFileDownload> retryJob = new KernelJob<IFileDownload>();
				retryJob.Run.From(runAt).Once();
				retryJob.Data = download;
				TorroRen.Kernel.Scheduling.Scheduler.SubmitJob<IFileDownload>(retryJob, RetryFailedDownload);
				logger.InfoFormat("Download will be requeued for attempt [{0}] in [{1}] seconds", download.Attempts + 1, i);
			}
		}

		/// <summary>
		/// Fires the callbacks once a file has finished downloading
		/// </summary>
		/// <param name="file"></param>
		private void RaiseOnFileDownloaded(IFile file)
		{
			if (OnFileDownloaded != null)
			{
				OnFileDownloaded(this, new FileDownloadEventArgs(file));
			}
		}

		/// <summary>
		/// Fired by IFileDownloader
		/// Not currently implemented
		/// </summary>
		/// <param name="download"></param>
		private void downloader_OnProgressChanged(IFileDownload download)
		{
		}
		#endregion

		/// <summary>
		/// Dipose Semaphores
		/// </summary>
		public void Dispose()
		{
			// These semaphores are static, so disposing them affects every DownloadManager
			// instance.
			if (semaphore != null)
			{
				semaphore.Dispose();
			}

			if (semaphoreThread != null)
			{
				semaphoreThread.Dispose();
			}
		}
	}
}
