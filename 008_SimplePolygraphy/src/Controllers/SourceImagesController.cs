/*
 * Saves uploaded files into the configured source-images folder. Initialize creates the folder
 * when it is absent. Upload checks every file first, then saves each one under its bare file name
 * while holding a lock object tied to that name, so concurrent uploads of the same name run one at
 * a time. The lock objects live in static dictionaries guarded by locking _lockDictionary, and a
 * per-name count removes an entry once its last user finishes. If any save fails, the files this
 * request already saved are deleted and 400 is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy.Controllers
{
   // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
   using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

   [ApiKeyAuthorizationFilter(false)]
   public class SourceImagesController : ApiController
   {
      private readonly string _sourceImagesDirPath;

      /// <summary>
      /// Maps each file name to the object locked while that name is being saved. The dictionary
      /// itself is the guard for both dictionaries.
      /// </summary>
      public static readonly Dictionary<string, object> _lockDictionary = new Dictionary<string, object>();

      /// <summary>
      /// Number of requests currently holding or waiting on each name's lock object. When it drops
      /// to zero, the name is removed from both dictionaries.
      /// </summary>
      private static readonly Dictionary<string, int> _lockCounts = new Dictionary<string, int>();

      private HttpContextBase _currentHttpContextBase;
      /// <summary>
      /// Wraps HttpContext.Current on first use and reuses that wrapper for the rest of the
      /// request.
      /// </summary>
      protected virtual HttpContextBase CurrentHttpContext => _currentHttpContextBase ?? (_currentHttpContextBase = new HttpContextWrapper(HttpContext.Current));

      public SourceImagesController()
      {
         _sourceImagesDirPath = SimplePolygraphy.Code.SpConfiguration.Instance.SourceImagesFolderPath;
      }

      protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
      {
         base.Initialize(controllerContext);

         if (!Directory.Exists(_sourceImagesDirPath))
         {
            Directory.CreateDirectory(_sourceImagesDirPath);
         }
      }

      [HttpPost]
      public HttpResponseMessage Upload(bool overwriteExistingFiles = false)
      {
         // A request with no files gets 204.
         if (CurrentHttpContext.Request.Files.Count < 1)
         {
            return new HttpResponseMessage(HttpStatusCode.NoContent);
         }

         // If any file is empty, the whole request gets 204 before anything is saved.
         for (var i = 0; i < CurrentHttpContext.Request.Files.Count; i++)
         {
            if (CurrentHttpContext.Request.Files[i].ContentLength <= 0)
            {
               return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
         }

         var sourceImages = new List<string>();
         for (var i = 0; i < CurrentHttpContext.Request.Files.Count; i++)
         {
            var file = CurrentHttpContext.Request.Files[i];
            // Path.GetFileName drops client-supplied directory parts. The file lands directly in
            // the folder, and uploads with the same leaf name share one lock.
            var fileName = Path.GetFileName(file.FileName);
            object lockObject;
            // The lookup and the count increment happen in one critical section, so another
            // request's cleanup cannot remove the entry between them.
            lock (_lockDictionary)
            {
               if (!_lockDictionary.TryGetValue(fileName, out lockObject))
               {
                  lockObject = new object();
                  _lockDictionary.Add(fileName, lockObject);
               }
               int count;
               _lockCounts.TryGetValue(fileName, out count);
               _lockCounts[fileName] = count + 1;
            }

            lock (lockObject)
            {
               try
               {
                  sourceImages.Add(SaveImage(file, fileName, overwriteExistingFiles));
               }
               catch (Exception ex)
               {
                  var msg = $"Unable to save {fileName} file.";
                  Logger.Warning(msg, ex);

                  // Deletes only the files this request saved earlier. The failing file was never
                  // added to the list.
                  foreach(var sourceImage in sourceImages)
                  {
                     File.Delete(sourceImage);
                  }
                  throw ControllerHelper.CreateHttpResponseException(msg, HttpStatusCode.BadRequest);
               }
               finally
               {
                  // Runs on both success and failure. It decrements the count under the dictionary
                  // lock and drops the name once no request uses it.
                  lock (_lockDictionary)
                  {
                     if (--_lockCounts[fileName] == 0)
                     {
                        _lockCounts.Remove(fileName);
                        _lockDictionary.Remove(fileName);
                     }
                  }
               }
            }
         }
         return new HttpResponseMessage(HttpStatusCode.OK);
      }

      /// <summary>
      /// When overwriteExistingFiles is false, an existing file throws here. Upload then rolls back
      /// and responds with 400.
      /// </summary>
      private string SaveImage(HttpPostedFileBase file, string fileName, bool overwriteExistingFiles)
      {
         var filePath = Path.Combine(_sourceImagesDirPath, fileName);
         if (!overwriteExistingFiles && File.Exists(filePath))
         {
            throw new Exception("OverwriteExistingFiles is false, and file is exist!");
         }
         file.SaveAs(filePath);
         return filePath;
      }
   }
}
