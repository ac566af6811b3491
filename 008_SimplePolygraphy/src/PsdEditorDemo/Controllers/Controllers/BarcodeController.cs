/*
 * Handles POST requests that turn a barcode description, output dpi, size and placeholder text and
 * font into barcode metadata, or that check barcode content. Each endpoint calls BarcodeService
 * and returns the result as a JSON string. The vCard, URL and phone endpoints make the same call
 * with the QR code name. The linear endpoint first requires a barcode format and then passes the
 * barcode name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimplePolygraphy.Code.Controllers;
using System.Web.Http;
using ProductBar = CustomersCanvas.Core.ProductModel.Items.BarcodeData;
using ControllerHelper = SimplePolygraphy.Code.Controllers.ControllerHelper;
using BarcodeService = CustomersCanvas.Core.Services.BarcodeService;

namespace PsdEditorDemo.Controllers.Controllers
{
	[ApiKeyAuthorizationFilter(false)]
	public class BarcodeController : ApiController
	{
		/// <summary>
		/// Passed as the last argument of GetBarcodeMetadata to choose between QR and linear
		/// output.
		/// </summary>
		private const string _qrCodeName = "QR code";
		private const string _barcodeName = "Barcode";
		private readonly BarcodeService _barcodeService;

		/// <summary>
		/// The injected service is the controller's only state.
		/// </summary>
		public BarcodeController(BarcodeService barcodeService)
		{
			_barcodeService = barcodeService;
		}

		[HttpPost]
		public string CreateForVCard(ProductBar barcode, float dpi, int size,
			string stubText = "Sample", string stubPostScriptName = "ArialMT")
		{
			// Identical to the URL and phone endpoints; only the route differs.
			return Serialize(_barcodeService.GetBarcodeMetadata(barcode, dpi, size, stubText, stubPostScriptName, _qrCodeName));
		}

		[HttpPost]
		public string CreateForUrl(ProductBar barcode, float dpi, int size,
			string stubText = "Sample", string stubPostScriptName = "ArialMT")
		{
			return Serialize(_barcodeService.GetBarcodeMetadata(barcode, dpi, size, stubText, stubPostScriptName, _qrCodeName));
		}

		[HttpPost]
		public string CreateForPhone(ProductBar barcode, float dpi, int size,
			string stubText = "Sample", string stubPostScriptName = "ArialMT")
		{
			return Serialize(_barcodeService.GetBarcodeMetadata(barcode, dpi, size, stubText, stubPostScriptName, _qrCodeName));
		}

		[HttpPost]
		public string CreateForLinearBarcode(ProductBar barcode, float dpi, int size, 
			string stubText = "Sample", string stubPostScriptName = "ArialMT")
		{
			// A missing format is rejected with 400 Bad Request before the service is called.
			if (!barcode.BarcodeFormat.HasValue)
			{
				throw ControllerHelper.CreateHttpResponseException("Parameter: \"bar code format\"",
					System.Net.HttpStatusCode.BadRequest, null);
			}
			return Serialize(_barcodeService.GetBarcodeMetadata(barcode, dpi, size, stubText, stubPostScriptName, _barcodeName));
		}

		[HttpPost]
		public string ValidateBarcodeContent(ProductBar barcode)
		{
			return Serialize(_barcodeService.ValidateBarcodeContentData(barcode));
		}

		private string Serialize(object objectForSerialize)
		{
			// Builds new settings on each call so that property names are written in camelCase.
			return JsonConvert.SerializeObject(objectForSerialize, new JsonSerializerSettings
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver()
			});
		}
	}
}
