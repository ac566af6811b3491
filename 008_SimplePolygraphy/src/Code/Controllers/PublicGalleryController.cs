/*
 * Serves a public image gallery rooted at the configured PublicGalleryFolderPath over Web API. It
 * lists categories with file counts, lists a category's files as gallery items, and streams single
 * files, optionally cropped, resized and rotated. GetCategoryFiles builds each item's URL from the
 * file's path relative to the gallery folder. That relative path is what GetFile later joins back
 * onto PublicGalleryFolderPath to read the file.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Exceptions;
using NLog;
using SimplePolygraphy.Code.ImagePicker;
using SimplePolygraphy.Code.Services;
using SimplePolygraphy.Controllers;

namespace SimplePolygraphy.Code.Controllers
{
	[ApiKeyAuthorizationFilter(false)]
	public class PublicGalleryController : ApiController
	{
		private readonly ICcFileReader _fileReader; 
		private readonly ICcConfiguration _config;
		private readonly ICategoriesManager _categoriesManager;
		private readonly IMetaDataCache _metaDataCache;
		private readonly ILogger _logger;

		public PublicGalleryController(ICcFileReader fileReader, ICcConfiguration config, ICategoriesManager categoriesManager, IMetaDataCache metaDataCache)
		{
			_fileReader = fileReader;
			_config = config;
			_categoriesManager = categoriesManager;
			_metaDataCache = metaDataCache;
			_logger = LogManager.GetCurrentClassLogger();
		}

		[HttpGet]
		[ActionName("Files")]
		public HttpResponseMessage GetFile(string filePath, int x = 0, int y = 0, int originalWidth = 0, int originalHeight = 0, int width = 0, int height = 0, float angle = 0)
		{
			// The client path is normalized before being joined to the gallery folder, so every
			// lookup is relative to PublicGalleryFolderPath.
			filePath = Path.Combine(_config.PublicGalleryFolderPath, PathUtils.NormalizePath(filePath));
			// With the default zeros, both the region and the target size are empty; the reader
			// receives them unchanged.
			var region = new Rectangle(x, y, originalWidth, originalHeight);

			try
			{
				var file = _fileReader.GetFile(filePath, region, new Size(width, height), angle);
				return ControllerHelper.StreamToResponse(file.Stream, file.MimeType, file.Name);
			}
			catch (CcArgumentException ex)
			{
				_logger.Error(ex);
				// Only CcArgumentException becomes a 400 response; any other exception propagates.
				return ControllerHelper.ErrorMessageToResponse(ex.Message, HttpStatusCode.BadRequest);
			}
		}

		/// <summary>
		/// The gallery's categories (its folders that hold files, the gallery folder itself named as RootCategoryName),
		/// after the category of all their files, whose id is AllCategoryName.
		/// </summary>
		[HttpGet]
		[ActionName("Categories")]
		public IEnumerable<object> GetCategories()
		{
			var categories = _categoriesManager.GetCategories().Select(c => new { Id = c.HashCodeString, Name = c.ParentDirAlias, FileCount = c.Files.Count }).ToList();
			var all = SpConfiguration.Instance.AllCategoryName;
			// The all-files entry goes first with the summed count, so categories holding 3 and 5
			// files give it a FileCount of 8.
			categories.Insert(0, new { Id = all, Name = all, FileCount = categories.Sum(c => c.FileCount) });
			return categories;
		}

		/// <summary>The files of one category (of all, by AllCategoryName), each with the URL of the Files action that serves it.</summary>
		[HttpGet]
		[ActionName("Files")]
		public GetFilesResponse GetCategoryFiles(string categoryId)
		{
			// A non-matching id that resolves to no tree item throws a 404 instead of returning an
			// empty list.
			var categories = categoryId == SpConfiguration.Instance.AllCategoryName ? _categoriesManager.GetCategories() : new[]
			{
				_categoriesManager.GetTreeItemByHash(categoryId) ?? throw ControllerHelper.CreateHttpResponseException("Category does not exist", HttpStatusCode.NotFound)
			};
			var items = categories.SelectMany(c => c.Files.Select(file => GetGalleryItem(c.ParentDirPath, file))).ToArray();
			// Everything is returned as one page: PageSize equals Total, and NextPage -1 signals
			// that no further page exists.
			return new GetFilesResponse { Total = items.Length, PageSize = items.Length, NextPage = -1, Items = items };
		}

		private GalleryItem GetGalleryItem(string folder, string fileName)
		{
			var path = Path.Combine(folder, fileName);
			// Backslashes become URL slashes, and "#" is encoded as "%23" so it is not read as a
			// fragment. For example, "Logos\a#1.png" becomes ".../Public/Files/Logos/a%231.png".
			var url = UrlUtil.GetApplicationUrl() + "/api/Gallery/Public/Files/" + path.Replace('\\', '/').Replace("#", HttpUtility.UrlEncode("#"));
			// Metadata is refreshed from the absolute path, while the item keeps the relative
			// folder and file name.
			return ImagePickerController.CreateGalleryItem(_metaDataCache.UpdateMetadata(Path.Combine(_config.PublicGalleryFolderPath, path)), fileName,
				url, url, false, null, folder, ImagePickerController.SvgActionMode.Vector, 0);
		}
	}
}
