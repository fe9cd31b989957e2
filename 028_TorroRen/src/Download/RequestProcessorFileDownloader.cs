/*
 * Downloads one file chunk by chunk through a request processor shared by every instance. Each
 * chunk is written into a temporary file at the running byte offset, and the file is moved onto
 * the target after the last chunk arrives. Start checks state and runs the whole transfer
 * synchronously on the calling thread. Stop sets a flag that the chunk loop checks, and Cancel
 * only marks a downloader that has not started. Any exception marks the download Failed and raises
 * OnError, and the temporary file is deleted afterwards in every case.
 */
using System;
using System.IO;

using TorroRen.RateLimiters;
using TorroRen.Addins;
using TorroRen.Logging;
using TorroRen.Network;
using TorroRen.Network.Wcf;
using TorroRen.Common;

using Agatha.Common;
using Agatha.TinyIoC;
using System.Threading;
using TorroRen.ServiceStack;
using TorroRen.IO;

namespace TorroRen.Download
{
	internal class RequestProcessorFileDownloader : BaseFileDownloader
	{
		#region Private fields

		private IFileDownload fileDownload;

		private bool busy;
		private bool stopped;
		private bool cancelled;

		private const string MaxMemKeyName = "TorroRen.MemoryMaximum";
		#endregion

		#region Public properties

		public bool Busy { get { return busy; } }
		public override IFileDownload FileDownload
		{
			get
			{
				return fileDownload;
			}
			set
			{
				// The download can be set only once and a second assignment throws, so each
				// instance serves exactly one download.
				if (fileDownload == null)
				{
					fileDownload = value;
				}
				else
				{
					throw new InvalidOperationException("RequestProcessorFileDownloader is not reusable");
				}
			}
		}
		public override bool Cancelled
		{
			get { return cancelled; }
		}
		#endregion

		#region Constructors
		static RequestProcessorFileDownloader()
		{
			// The static constructor runs once before the first instance is created. It
			// initialises the client configuration, then loads the shared request processor with
			// the endpoint URL from configuration.
			new ClientConfiguration(typeof(BaseTorroRenRequest).Assembly, typeof(Container)).Initialize();
			
			requestProcessor = ExtensionLoader.LoadExtension<IRequestProcessor>("/TorroRen/Download/RequestProcessor", typeof(RequestProcessorWcfAgent), ServiceManager.ConfigurationService.GetValue("TorroRen.Network", "NetworkService.DefaultEndpointUrl"), false);
		}
		public RequestProcessorFileDownloader(IFileDownload download) : base(download) { }
		#endregion

		#region Public methods
		public override void Start()
		{
			if (FileDownload == null)
			{
				throw new InvalidOperationException("Cannot start a null file download");
			}
			if (Busy)
			{
				throw new InvalidOperationException("Already downloading a file");
			}
			if (this.FileDownload.Status != FileDownloadStatus.NotStarted)
			{
				throw new InvalidOperationException("File download in an invalid state");
			}
			// The flags are reset before the transfer. Because the transfer runs synchronously,
			// busy stays true until it ends.
			this.busy = true;
			this.stopped = false;
			this.cancelled = false;
			DownloadFileInternal();
		}
		#endregion
		#region Private methods
		private static IRequestProcessor requestProcessor;
		private void DownloadFileInternal()
		{
			// The temp path is obtained before the try block so that the finally block can delete
			// it.
			Uri tempPath = Environment.Paths.GetTempFilePath();
			try
			{
				// if network (airplane, whatever) isn't available
				// don't attempt to do anything
				// this prevents a system hang downloading tmp files forever
				if (!ServiceManager.NetworkService.NetworkIsAvailable())
				{
					throw new ApplicationException("Skip file download due to the configured limits");
				}

				using (SynchronousRequestDispatcher dispatcher = new SynchronousRequestDispatcher(requestProcessor))
				{
					FileRequest request = new FileRequest();
					request.FileID = this.FileDownload.File.FileID;
					// The transfer begins at chunk 0. The same request object is reused, and its
					// index is incremented after each response.
					request.ChunkIndex = 0;
					dispatcher.Add(request);

					this.FileDownload.Started = DateTime.Now;
					this.RaiseOnStarted();
					
					bool end = false;
					while (!end)
					{
						// Checking Memory
						if (Utils.MemoryControl.IsMemoryLow())
						{
							throw new OutOfMemoryException("Skip ProcessDownloadQueue because of MemoryControl");
						}
						else if (!FileDownloadLimiter.TryProcess(1) && !stopped)
						{
							ManualResetEvent mre = new ManualResetEvent(false);
							mre.WaitOne(TimeSpan.FromSeconds(1));
						}
						else if (!stopped)
						{
							FileResponse response = dispatcher.Get<FileResponse>();
							// A server error marks the download Failed and throws into the catch
							// block below.
							if (response.HasError)
							{
								Exception exc = new Exception(string.Format("Unexpected error of type [{0}] in server response ([{1}])", Enum.GetName(typeof(ExceptionType), response.ExceptionType), response.Exception.Message));
								this.FileDownload.Status = FileDownloadStatus.Failed;
								throw exc;
							}
							using (Stream src = new MemoryStream(response.Bytes))
							{
								// The offset is the byte count so far. After two 65,536-byte
								// chunks, the third chunk is written at offset 131,072.
								DownloadManagerFileHelper.AppendStreamToFile(src, (int)this.FileDownload.BytesDownloaded, response.Length, tempPath.LocalPath);
							}

							this.FileDownload.BytesDownloaded += response.Bytes.Length;

							this.RaiseOnProgressChanged();

							request.ChunkIndex++;
							dispatcher.Clear();
							dispatcher.Add(request);
							end = response.LastChunk;
						}
						else
						{
							// After a stop the loop exits with end still false, so no move happens
							// and the finally block deletes the partial temp file.
							this.FileDownload.Status = FileDownloadStatus.Cancelled;
							this.RaiseOnStopped();
							break;
						}
					}

					if (end)
					{
						// An existing target is deleted first so that the move can take its place.
						if (IO.File.Exists(this.FileDownload.File.Target))
						{
							IO.File.Delete(this.FileDownload.File.Target);
						}
						IO.File.Move(tempPath, this.FileDownload.File.Target);
						this.FileDownload.Status = FileDownloadStatus.Completed;
						this.FileDownload.Completed = System.DateTime.Now;
						this.RaiseOnFinished();
					}
				}
			}
			catch (Exception e)
			{
				// The status is set before OnError fires, so handlers see Failed.
				this.FileDownload.Status = FileDownloadStatus.Failed;

				RaiseOnError(e);
			}
			finally
			{
				this.CleanTempFile(tempPath);
				this.busy = false;
			}
		}
		#endregion

		/// <summary>
		/// Stop is only valid while a transfer runs. The transfer ends at the next loop iteration,
		/// not immediately.
		/// </summary>
		public override void Stop()
		{
			if (Busy)
			{
				stopped = true;
			}
			else
			{
				throw new InvalidOperationException("Not downloading a file");
			}
		}

		/// <summary>
		/// Cancel is only valid before Start. DownloadManager uses it to skip a duplicate, and
		/// Cancelled then makes DoDownload release its slots.
		/// </summary>
		public override void Cancel()
		{
			if (!Busy)
			{
				cancelled = true;
			}
			else
			{
				throw new InvalidOperationException("Downloading a file");
			}
		}

		/// <summary>
		/// After a successful move the temp path no longer exists, so nothing is deleted. Deletion
		/// errors are logged, not thrown, so the finally block cannot replace the download's
		/// outcome.
		/// </summary>
		private void CleanTempFile(Uri path)
		{
			if (IO.File.Exists(path))
			{
				try
				{
					IO.File.Delete(path);
				}
				catch (Exception e)
				{
					logger.Warn("Error deleting temp file", e);
				}
			}
		}
	}
}
