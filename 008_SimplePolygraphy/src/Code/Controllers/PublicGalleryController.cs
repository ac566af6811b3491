using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Exceptions;
using NLog;
using SimplePolygraphy.Code.Services;

namespace SimplePolygraphy.Code.Controllers
{
	[ApiKeyAuthorizationFilter(false)]
	public class PublicGalleryController : ApiController
	{
		private readonly ICcFileReader _fileReader; 
		private readonly ICcConfiguration _config;
		private readonly ILogger _logger;

		public PublicGalleryController(ICcFileReader fileReader, ICcConfiguration config)
		{
			_fileReader = fileReader;
			_config = config;
			_logger = LogManager.GetCurrentClassLogger();
		}

		[HttpGet]
		[ActionName("Files")]
		public HttpResponseMessage GetFile(string filePath, int x = 0, int y = 0, int originalWidth = 0, int originalHeight = 0, int width = 0, int height = 0, float angle = 0)
		{
			// The requested path is normalised and taken relative to the configured gallery
			// folder.
			filePath = Path.Combine(_config.PublicGalleryFolderPath, PathUtils.NormalizePath(filePath));
			// originalWidth and originalHeight are the crop region's size; all four default to
			// zero.
			var region = new Rectangle(x, y, originalWidth, originalHeight);

			try
			{
				// Zero width, height or angle are passed through unchanged; the file reader
				// decides what they mean.
				var file = _fileReader.GetFile(filePath, region, new Size(width, height), angle);
				return ControllerHelper.StreamToResponse(file.Stream, file.MimeType, file.Name);
			}
			catch (CcArgumentException ex)
			{
				_logger.Error(ex);
				// Only argument errors become 400; any other exception leaves this action
				// unhandled.
				return ControllerHelper.ErrorMessageToResponse(ex.Message, HttpStatusCode.BadRequest);
			}
		}
	}
}
