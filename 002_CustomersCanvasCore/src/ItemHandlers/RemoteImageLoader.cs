/*
 * Downloads images by URL and stores them in the file cache, so that concurrent requests for one
 * URL share a single download. Each URL string maps to one ImageDownloadState in a dictionary
 * guarded by _lockObject, and each state also locks itself. DownloadImageToCache checks the cache
 * first, then gets or creates the state, starts it at most once, waits for it, and either turns a
 * failure into an exception or returns a private copy of the bytes. A timer runs every minute and
 * drops states that finished more than 120 seconds ago and were not touched since, disposing their
 * buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.ItemHandlers.Common;

using NLog;

using ILogger = NLog.ILogger;

namespace CustomersCanvas.Core.ItemHandlers
{
  /// <summary>
  /// Downloads images from remote and puts them in the file cache.
  /// 
  /// It is responsible of managing concurrent requests,
  /// thread-safely merge them meaning no concurrent image requres
  /// will download image twice.
  /// 
  /// Thread-safe.
  /// </summary>
  public class RemoteImageLoader
  {
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// One download per URL, with the whole response buffered in memory. Every access refreshes
    /// LastUpdated, which keeps a state in use away from cleanup.
    /// </summary>
    private class ImageDownloadState : IDisposable
    {
      /// <summary>
      /// Idle time after finishing before cleanup may drop the state: a state finished at time t
      /// and never touched again becomes eligible at the first timer tick after t + 120 s.
      /// </summary>
      private const int _inactiveSeconds = 120;

      private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

      private readonly string _url;
      private Task _downloadTask;
      private MemoryStream _resultStream;
      private bool _downloadStarted = false;
      private bool _downloadFinished = false;

      /// <summary>
      /// Last updated time in local time.
      /// </summary>
      public DateTime LastUpdated { get; private set; }

      /// <summary>
      /// True when instance need to be disposed.
      /// </summary>
      public bool IsFinishedAndInactive
      {
        // Both conditions are required, so a download still in progress is never removed, however
        // old it is.
        get { return _downloadFinished && (DateTime.Now - LastUpdated).TotalSeconds > _inactiveSeconds; }
      }

      public ImageDownloadState(string url)
      {
        this._url = url;
        SetLastUpdated();
      }

      /// <summary>
      /// Set by the background task when the download throws and left null on success; callers read
      /// it only after WaitUntilDownloaded has returned.
      /// </summary>
      public Exception Exception { get; set; }

      public void StartDownload()
      {
        // The instance lock makes the start happen once even under concurrent callers; later
        // callers only refresh the timestamp and return.
        lock (this)
        {
          SetLastUpdated();

          if (_downloadStarted)
          {
            return;
          }

          _downloadStarted = true;

          // The download runs on a task that is stored so that every caller can wait on the same
          // work.
          _downloadTask = Task.Factory.StartNew(() =>
          {
            try
            {
              using (var webClient = new WebClient())
              using (var remoteStream = webClient.OpenRead(_url))
              {
                _resultStream = new MemoryStream();
                remoteStream.CopyTo(_resultStream);

                // The flag is set only after the copy completes, so GetImageStream never copies a
                // partial buffer.
                _downloadFinished = true;
                SetLastUpdated();
              }
            }
            catch (Exception ex)
            {
              _logger.Error($"Unable to download image by url: {_url}");

              // The failure is recorded and the state is still marked finished, so waiters return
              // and cleanup can reclaim it; nothing is rethrown from the task.
              Exception = ex;
              _downloadFinished = true;
              SetLastUpdated();
            }
          });
        }
      }

      internal void SetLastUpdated()
      {
        this.LastUpdated = DateTime.Now;
      }

      /// <summary>
      /// Requires StartDownload first. Because the task catches its own exceptions, Wait returns
      /// normally after a failed download too.
      /// </summary>
      public void WaitUntilDownloaded()
      {
        if (_downloadTask == null)
        {
          throw new InvalidOperationException("WaitUntilDownloaded called before download started");
        }

        _downloadTask.Wait();
        SetLastUpdated();
      }

      /// <summary>
      /// Returns a new MemoryStream rewound to 0, so each caller can read or dispose it on its own.
      /// The shared buffer is rewound and copied under the lock because concurrent copies would
      /// move its position.
      /// </summary>
      public Stream GetImageStream()
      {
        if (!_downloadFinished)
        {
          throw new InvalidOperationException("GetImageStream called before download finished.");
        }

        lock (this)
        {
          SetLastUpdated();

          var streamIfStreamIsValid = new MemoryStream();
          _resultStream.Seek(0, SeekOrigin.Begin);
          _resultStream.CopyTo(streamIfStreamIsValid);
          streamIfStreamIsValid.Seek(0, SeekOrigin.Begin);
          return streamIfStreamIsValid;
        }
      }

      /// <summary>
      /// Releases the buffer; cleanup calls this only after removing the state from the dictionary.
      /// </summary>
      public void Dispose()
      {
        _logger.Trace($"Dispose ImageDownloadState {_url}");

        lock (this)
        {
          if (_resultStream != null)
          {
            _resultStream.Dispose();
            _resultStream = null;
          }
        }
      }
    }

    public RemoteImageLoader()
    {
      _fileCache = Configuration.FileCache;
      // The first tick comes after 60 s and then one follows every 60 s.
      _cleanupTimer = new Timer(CleanupDownloadTasks, null, 60 * 1000, 60 * 1000);
    }

    private readonly Timer _cleanupTimer;

    private readonly object _lockObject = new object();

    private readonly Dictionary<string, ImageDownloadState> _downloadTasks =
      new Dictionary<string, ImageDownloadState>();

    private readonly FileCache _fileCache;

    /// <summary>
    /// Gets file name part to store image url by.
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public virtual string GetImageUrlCacheName(Uri url)
    {
      // The same URL string always gives the same name, "<md5>.url.tmp", so repeated requests hit
      // the cache.
      var md5 = Md5Utils.ComputeStringId(url.ToString());
      return $"{md5}.url.tmp";
    }

    /// <summary>
    /// Any caller runs get-or-create, start and wait in this order; the first caller starts the
    /// download and the others only block on the same task.
    /// </summary>
    private ImageDownloadState GetImageDownloadState(Uri uri)
    {
      var result = GetOrCreateDownloadState(uri);

      result.StartDownload();

      result.WaitUntilDownloaded();
      return result;
    }

    private ImageDownloadState GetOrCreateDownloadState(Uri uri)
    {
      var key = uri.ToString();

      ImageDownloadState result;

      // Lookup and insert share one lock, so two threads asking for the same URL get the same
      // state; a reused state has its timestamp refreshed so cleanup skips it.
      lock (_lockObject)
      {
        if (_downloadTasks.ContainsKey(key))
        {
          result = _downloadTasks[key];
          result.SetLastUpdated();
        }
        else
        {
          result = new ImageDownloadState(key);
          _downloadTasks.Add(key, result);
        }
      }

      return result;
    }

    /// <summary>
    /// A WebException becomes a bad-request error naming the URL, any other failure becomes a
    /// can-not-download error, and success returns a copy that the caller owns.
    /// </summary>
    public Stream GetImageDownloadStateStream(Uri uri)
    {
      var downloadState = GetImageDownloadState(uri);
      if (downloadState.Exception is WebException)
      {
        throw ExceptionFactory.BadRequest(uri.AbsoluteUri, downloadState.Exception);
      }

      if (downloadState.Exception != null)
      {
        throw ExceptionFactory.CanNotDownloadImage(downloadState.Exception);
      }

      return downloadState.GetImageStream();
    }

    /// <summary>
    /// Returns the cache file id, not a path; on a cache hit no download happens.
    /// </summary>
    public virtual string DownloadImageToCache(Uri uri)
    {
      var gallerySrcUrl = GetImageUrlCacheName(uri);

      if (_fileCache.FileExists(gallerySrcUrl))
      {
        return gallerySrcUrl;
      }

      using (var remoteStreamForCustomerCanvas = GetImageDownloadStateStream(uri))
      {
        _fileCache.AddFileWithId(gallerySrcUrl, remoteStreamForCustomerCanvas, true);
      }

      return gallerySrcUrl;
    }

    /// <summary>
    /// Timer callback. Keys are picked under the lock, then each is removed by a call that checks
    /// again, because a state may be touched between the snapshot and the removal. Exceptions are
    /// logged so they do not escape the timer callback.
    /// </summary>
    private void CleanupDownloadTasks(object state)
    {
      var removedCount = 0;
      try
      {
        _logger.Info($"CleanupDownloadTasks starting (tasks count: {_downloadTasks.Count})");

        List<string> itemsToRemove;
        lock (_lockObject)
        {
          itemsToRemove = _downloadTasks.Where(x => x.Value.IsFinishedAndInactive).Select(x => x.Key).ToList();
        }
        foreach (var item in itemsToRemove)
        {
          if (TryDeleteImageDownloadState(item))
          {
            removedCount++;
          }
        }
      }
      catch (Exception exception)
      {
        _logger.Error(exception, "CleanupDownloadTasks got exception during cleanup");
      }
      finally
      {
        _logger.Info($"CleanupDownloadTasks done (removed tasks: {removedCount})");
      }
    }

    private bool TryDeleteImageDownloadState(string key)
    {
      lock (_lockObject)
      {
        if (!_downloadTasks.ContainsKey(key))
        {
          return false;
        }

        var imageDownloadState = _downloadTasks[key];
        // Re-checked under the lock, so a state refreshed after the snapshot stays in the
        // dictionary.
        if (imageDownloadState.IsFinishedAndInactive)
        {
          _downloadTasks.Remove(key);
          imageDownloadState.Dispose();
          return true;
        }

        return false;
      }
    }
  }
}
