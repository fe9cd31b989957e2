/*
 * Abstract base for file downloaders. It builds a group of rate limiters, declares the lifecycle
 * events and leaves the download state and Start, Stop and Cancel to subclasses. Subclasses report
 * progress through the Raise helpers, and each helper passes the current FileDownload to its
 * subscribers. FileDownloadLimiter exposes the group to subclasses as a single IRateLimiter.
 */
using System;

using TorroRen.RateLimiters;
using TorroRen.Addins;
using TorroRen.Logging;
using TorroRen.Network;
using TorroRen.Network.Wcf;
using TorroRen.Common;

using Agatha.Common;
using Agatha.TinyIoC;
using TorroRen.ServiceStack;
using TorroRen.IO;
using System.Reflection;

namespace TorroRen.Download
{
	public abstract class BaseFileDownloader : IFileDownloader
	{
		#region Private fields

		/// <summary>
		/// This static field is initialised in the type initializer of this base class, so the
		/// declaring type is BaseFileDownloader and every subclass shares this one logger.
		/// </summary>
		protected static readonly ILogger logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private RateLimiterGroup fileDownloadLimiter = new RateLimiterGroup();
		#endregion

		#region Constructors

		public BaseFileDownloader()
		{
			// Limiters come from the "/TorroRen/Download/RateLimiters" extension path. With none
			// registered the group is empty.
			foreach (IRateLimiter limiter in ExtensionLoader.LoadExtensions<IRateLimiter>("/TorroRen/Download/RateLimiters"))
			{
				fileDownloadLimiter.Add(limiter);
			}
		}
		/// <summary>
		/// The parameterless constructor runs first, so the limiters are loaded before FileDownload
		/// is assigned. The assignment goes through the subclass's override, so that setter's rules
		/// already apply during construction.
		/// </summary>
		public BaseFileDownloader(IFileDownload download) : this()
		{
			FileDownload = download;
		}
		#endregion

		#region Events
		public event Action<IFileDownload> OnStarted;

		public event Action<IFileDownload> OnStopped;

		public event Action<IFileDownload> OnProgressChanged;

		public event Action<IFileDownload> OnFinished;
		
		public event Action<IFileDownload, Exception> OnError;
		#endregion

		#region Private / Internal methods
		/// <summary>
		/// Each Raise helper does nothing when no handler is subscribed. Otherwise it invokes the
		/// handlers on the calling thread.
		/// </summary>
		protected void RaiseOnStarted()
		{
			if (OnStarted != null)
			{
				OnStarted(FileDownload);
			}
		}
		protected void RaiseOnStopped()
		{
			if (OnStopped != null)
			{
				OnStopped(FileDownload);
			}
		}
		protected void RaiseOnProgressChanged()
		{
			if (OnProgressChanged != null)
			{
				OnProgressChanged(FileDownload);
			}
		}
		protected void RaiseOnFinished()
		{
			if (OnFinished != null)
			{
				OnFinished(FileDownload);
			}
		}
		/// <summary>
		/// Error subscribers receive both the download and the exception that ended it.
		/// </summary>
		protected void RaiseOnError(Exception e)
		{
			if (OnError != null)
			{
				OnError(FileDownload, e);
			}
		}
		#endregion

		#region Public properties

		public abstract IFileDownload FileDownload { get; set; }
		public abstract bool Cancelled { get; }
		#endregion

		#region Public methods
		public abstract void Start();
		public abstract void Stop();
		public abstract void Cancel();
		#endregion

		#region Protected properties
		protected IRateLimiter FileDownloadLimiter
		{
			get { return fileDownloadLimiter; }
		}
		#endregion
	}
}
