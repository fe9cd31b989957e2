/*
 * Downloads a file over HTTP into a temporary file, using a URL built from a configured base
 * address and the file's URN. Start begins an asynchronous WebClient transfer. The progress and
 * completion handlers then update the shared download record's status, byte count and timestamps,
 * and raise the base class events. Network availability is checked before starting and again on
 * each progress report.
 */
using System;
using System.Net;
using System.ComponentModel;
using TorroRen.Download;
using TorroRen.IO;
using TorroRen.ServiceStack;
using TorroRen.Environment;

namespace HttpFileDownloader
{
	public class HttpFileDownloader : BaseFileDownloader
	{
		private IFileDownload fileDownload;
		private WebClient webClient = new WebClient();
		private bool cancelled = false;
		private Uri tempPath;

		public HttpFileDownloader(IFileDownload download) : base(download) 
		{
			// Fails here rather than in Start, which reads the same setting and passes it to the
			// Uri constructor.
			if (ServiceManager.ConfigurationService.GetValue("TorroRen.Network", "NetworkService.FileDownloadUrl") == null)throw new ApplicationException("Не задан параметр NetworkService.FileDownloadUrl");
		}

		public override IFileDownload FileDownload
		{
			get
			{
				return fileDownload;
			}
			set
			{
				// Cancel throws while a transfer is busy, so replacing a download mid-transfer
				// leaves the old value in place.
				if (fileDownload != null)
				{
					this.Cancel();
				}

				fileDownload = value;
			}
		}

		public override bool Cancelled
		{
			get { return cancelled; }
		}

		public override void Start()
		{
			if (!ServiceManager.NetworkService.NetworkIsAvailable())
			{
				FileDownload.Status = FileDownloadStatus.Error;
				FileDownload.Completed = DateTime.Now;
				RaiseOnError(new ApplicationException("Skip file download due to the configured limits"));
				return;
			}

			Uri uri = new Uri(ServiceManager.ConfigurationService.GetValue("TorroRen.Network", "NetworkService.FileDownloadUrl"));
			Uri uriFull = new Uri(uri, uri.AbsolutePath + (uri.AbsolutePath.EndsWith("/") ? "" : "/") + fileDownload.File.URN);

			tempPath = Paths.GetTempFilePath();
			// Removing the handlers first stops repeated Start calls on the same WebClient from
			// attaching each handler twice.
			webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
			webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
			webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
			webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
			webClient.DownloadFileAsync(uriFull, tempPath.LocalPath);
			FileDownload.Started = DateTime.Now;

			RaiseOnStarted();
		}

		void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			if (!ServiceManager.NetworkService.NetworkIsAvailable())
			{
				// Setting Paused before cancelling makes the completion handler skip its cancel
				// branch, so the temporary file is kept and no stop event is raised.
				FileDownload.Status = FileDownloadStatus.Paused;
				webClient.CancelAsync();
				RaiseOnError(new ApplicationException("Skip file download due to the configured limits"));
				return;
			}

			fileDownload.BytesDownloaded = e.BytesReceived;
			RaiseOnProgressChanged();
		}

		void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				// если отмена была вызвана из вне (от кнопки), то статус уже был установлен
				if (FileDownload.Status != FileDownloadStatus.Paused)
				{
					if (File.Exists(tempPath)) File.Delete(tempPath);
					FileDownload.Status = FileDownloadStatus.Paused;
					FileDownload.Completed = DateTime.Now;
					RaiseOnStopped();
				}
			}
			else if (e.Error != null)
			{
				if (File.Exists(tempPath)) File.Delete(tempPath);
				FileDownload.Status = FileDownloadStatus.Error;
				FileDownload.Completed = DateTime.Now;
				RaiseOnError(e.Error);
			}
			else
			{
				// The target changes only on success; the cancel and error paths delete only the
				// temporary file.
				if (File.Exists(FileDownload.File.Target)) File.Delete(FileDownload.File.Target);
				File.Move(tempPath, FileDownload.File.Target);
				FileDownload.Status = FileDownloadStatus.Finished;
				FileDownload.Completed = DateTime.Now;
				RaiseOnFinished();
			}
		}

		public override void Stop()
		{
			if (webClient.IsBusy)
			{
				webClient.CancelAsync();
			}
			else
			{
				throw new InvalidOperationException("Not downloading a file");
			}
		}

		public override void Cancel()
		{
			// Only an idle downloader can be marked cancelled, and nothing here resets the flag.
			if (!webClient.IsBusy)
			{
				cancelled = true;
			}
			else
			{
				throw new InvalidOperationException("Downloading a file");
			}
		}
	}
}
