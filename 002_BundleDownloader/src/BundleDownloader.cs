/*
 * Downloads a list of tracks one after another into a directory, resolving each track's URN
 * against a base URI and saving it under a unique .m4a name. Start runs the loop on the caller's
 * thread. For each track it starts an asynchronous WebClient download and then blocks until that
 * track's own event or the shared cancel event is signalled. The completion handler always signals
 * the track's event. It also sets the cancel event when the download was cancelled or failed with
 * any error other than HTTP 404, and keeps that error for Start to return. Stop, called from
 * another thread, aborts the running download and sets the cancel event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;

using Common.Logging;

using DbLayer.DTO;

namespace BundleDownloader
{
  using BundleTrack = DesignData;

  public sealed class BundleDownloader
  {
    private readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly List<BundleTrack> _tracks;
    private readonly Uri _baseUri;
    private readonly string _downloadDirectory;
    private readonly WebClient _webClient = new WebClient();
    /// <summary>
    /// Shared by Start, Stop and the completion handler. Start resets it on entry, and once it is
    /// set the loop breaks after the current track.
    /// </summary>
    private readonly ManualResetEvent _cancelHandle = new ManualResetEvent(false);

    /// <summary>
    /// Written only when a download fails fatally; Start returns whatever it holds, so null means
    /// no fatal error was recorded.
    /// </summary>
    private Exception _error;

    private const string FilenameExtension = ".m4a";

    public event EventHandler<MessageEventArgs> MessageChanged;

    public BundleDownloader(
      IEnumerable<BundleTrack> tracks,
      Uri baseUri, string downloadDirectory
    )
    {
      _tracks = tracks.ToList();
      _baseUri = baseUri;
      _downloadDirectory = downloadDirectory;

      _webClient.DownloadFileCompleted += this.WebClient_OnDownloadFileCompleted;

      _logger.DebugFormat(
        "BundleDownloader ctr. {0} tracks, BaseUri: {1}, DownloadDir: {2}",
        _tracks.Count, _baseUri, _downloadDirectory
      );
    }

    /// <summary>
    /// The user state is the per-track event from DownloadTrack. It is set after _error and the
    /// cancel event are updated, so a released Start already sees them.
    /// </summary>
    private void WebClient_OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        _logger.Debug("OnDownloadFileCompleted() - cancellation handled");
        _cancelHandle.Set();
      }
      else if (e.Error != null)
      {
        _logger.Debug("OnDownloadFileCompleted() - exception occured:\r\n {0}", e.Error);
        _logger.ErrorFormat("Скачивание трека завершилось ошибкой: {0}", e.Error.Message);

        if (ErrorIsFatal(e.Error))
        {
          _error = e.Error;
          _cancelHandle.Set();

          _logger.Debug("OnDownloadFileCompleted() - cancel download because of fatal error");
          _logger.Error("Скачивание плейлиста прервано из-за критической ошибки");
        }
      }
      else
      {
        _logger.Debug("OnDownloadFileCompleted() handled");
      }

      (e.UserState as ManualResetEvent).Set();
    }

    /// <summary>
    /// Recurses once per name that is already taken. For example, if song.m4a and song_1.m4a exist,
    /// counter 0 and 1 fail and dir/song_2.m4a is returned.
    /// </summary>
    private static string GetUniqueFileName(string directory, string filename, int counter = 0)
    {
      string basePath;
      if (counter == 0)
      {
        basePath = Path.Combine(directory, filename);
      }
      else
      {
        basePath = Path.Combine(directory, filename) + string.Format("_{0}", counter);
      }

      if (!File.Exists(basePath + FilenameExtension))
      {
        return basePath + FilenameExtension;
      }
      else
      {
        counter = counter + 1;
        return GetUniqueFileName(directory, filename, counter);
      }
    }

    /// <summary>
    /// A track that returns 404 is logged and skipped, and the loop moves on to the next one.
    /// </summary>
    public Exception Start()
    {
      _logger.Debug("Start() invoked...");
      _logger.Info("Скачивание плейлиста запущено.");
      _cancelHandle.Reset();

      for (var i = 0; i < _tracks.Count; i++)
      {
        var track = _tracks[i];
        // Standard Uri resolution applies, so an absolute URN replaces the base URI entirely.
        Uri trackUri = new Uri(_baseUri, track.URN);

        // GetFileName drops any directory part of the track name, so the file is always written
        // into the download directory. A design without a name (a local file) is named after its URN.
        var trackFilename = Path.GetFileName(string.IsNullOrEmpty(track.TrackName) ? track.URN : track.TrackName);
        foreach (char c in Path.GetInvalidFileNameChars())
        {
          trackFilename = trackFilename.Replace(c.ToString(), string.Empty);
        }

        _logger.DebugFormat("trying to get unique filename for {0}", trackFilename);
        var downloadFilename = GetUniqueFileName(_downloadDirectory, trackFilename);
        _logger.DebugFormat("unique filename for {0} is {1}", trackFilename, downloadFilename);

        var trackPath = downloadFilename;

        var message = string.Format("Скачивается трек [{0}/{1}]: {2}...", i + 1, _tracks.Count, trackFilename);
        RaiseMessageChanged(message);
        _logger.Info(message);

        var trackDownloadHandle = DownloadTrack(trackUri, trackPath);
        // Stop sets the cancel event directly, so this wait can return before the cancelled
        // download's completion handler has run.
        WaitHandle.WaitAny(new[] { trackDownloadHandle, _cancelHandle });

        // A skipped track (404) leaves the empty file the download created; it is removed.
        if (File.Exists(trackPath) && new FileInfo(trackPath).Length == 0)
          File.Delete(trackPath);

        // A zero timeout only tests the cancel event without blocking; it is set by Stop or by a
        // fatal error.
        if (_cancelHandle.WaitOne(TimeSpan.Zero))
          break;

      }

      _logger.DebugFormat("Start() completed.");
      _logger.Info("Скачивание плейлиста окончено.");

      return _error;
    }

    /// <summary>
    /// Meant to be called from another thread while Start waits. CancelAsync makes the completion
    /// handler see Cancelled.
    /// </summary>
    public void Stop()
    {
      _logger.Debug("Stop() invoked...");
      if (_webClient.IsBusy)
      {
        _webClient.CancelAsync();
      }

      _cancelHandle.Set();
    }

    private WaitHandle DownloadTrack(Uri downloadUri, string downloadPath)
    {
      _logger.DebugFormat(
        "DownloadTrack() invoked... URL: {0}. Path: {1}.",
        downloadUri, downloadPath
      );

      var waitHandle = new ManualResetEvent(false);
      // Passing the event as the user state lets the completion handler signal exactly this
      // track's wait.
      _webClient.DownloadFileAsync(downloadUri, downloadPath, waitHandle);

      return waitHandle;
    }

    private void RaiseMessageChanged(string message)
    {
      var eventHandler = MessageChanged;
      if (eventHandler != null)
      {
        eventHandler(this, new MessageEventArgs(message));
      }
    }

    /// <summary>
    /// Only a WebException carrying an HTTP 404 response is non-fatal. Timeouts, connection
    /// failures, other status codes and non-web exceptions all stop the whole playlist.
    /// </summary>
    private static bool ErrorIsFatal(Exception error)
    {
      var webError = error as WebException;
      if (webError != null)
      {
        var response = webError.Response as HttpWebResponse;
        if (response != null)
          if (response.StatusCode == HttpStatusCode.NotFound)
            return false;
      }

      return true;
    }
  }
}
