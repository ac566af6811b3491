/*
 * Saves and loads an editor state as JSON files for the product, the rendering config and the UI
 * config, written as UTF-16 text into a tar archive. Serialize adds the three files in turn.
 * Deserialize first peeks at the stream and treats one starting with '{' as bare product JSON;
 * anything else is opened as an archive. An archive without renderingConfig.json is read through
 * the nested ProductRenderingSettings shape, which rebuilds a RenderingConfig from product.json by
 * pairing surfaces and print areas by index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using ColorConverter = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter;
using AutoMapper;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json.Serialization;
using FlipType = Aurigma.GraphicsMill.Transforms.FlipType;

namespace SimplePolygraphy.Code.Serialization
{
	public class StateFileSerializer
	{
		/// <summary>
		/// Files are both written and read with this encoding, so it has to stay the same on both
		/// sides for saved states to decode.
		/// </summary>
		private static readonly Encoding _textEncoding = Encoding.Unicode;
		private static readonly string _productFileName = "product.json";
		private static readonly string _renderingFileName = "renderingConfig.json";
		private static readonly string _uiConfigFileName = "uiConfig.json";

		/// <summary>
		/// Builds a product converter bound to a given resource storage, so each call can choose
		/// where product resources are read or written.
		/// </summary>
		private readonly ProductJsonConverter.Factory _createProductConverter;
		private readonly ColorConverter _colorConverter;

		public StateFileSerializer(ProductJsonConverter.Factory productConverterFactory, ColorConverter colorConverter)
		{
			_createProductConverter = productConverterFactory;
			_colorConverter = colorConverter;
		}

		/// <summary>
		/// With no resource storage passed, the archive itself receives the product's resources,
		/// next to the JSON files. The archive is disposed only after all three files are added.
		/// </summary>
		public void Serialize(State state, Stream outStream, ISerializableStorage resourceStorage = null)
		{
			using (var archive = new TarArchive(outStream, TarArchive.Mode.Writing))
			{
				resourceStorage = resourceStorage ?? archive;

				SerializeToStorage(state.Product, _productFileName, archive, _createProductConverter(resourceStorage));
				SerializeToStorage(state.RenderingConfig, _renderingFileName, archive, _colorConverter);
				SerializeToStorage(state.UiConfig, _uiConfigFileName, archive);
			}
		}

		/// <summary>
		/// The JSON text is encoded with _textEncoding, and the bytes are wrapped in a MemoryStream
		/// that lives only for the AddFileWithId call.
		/// </summary>
		private static void SerializeToStorage(object obj, string name, ISerializableStorage dataStorage, params JsonConverter[] converters)
		{
			var serialized = JsonConvert.SerializeObject(obj, converters);
			using (var memStream = new MemoryStream(_textEncoding.GetBytes(serialized)))
			{
				dataStorage.AddFileWithId(name, memStream);
			}
		}

		/// <summary>
		/// stateStream must be seekable, because the format check reads one character and then
		/// rewinds.
		/// </summary>
		public SpState Deserialize(Stream stateStream, ISerializableStorage resourceStorage, bool optimizedState)
		{
			if (IsOptimizedStatePrior410(stateStream))
				return DeserializeOptimizedStatePrior420(stateStream, resourceStorage);

			using (var archive = BaseArchive.CreateArchive(stateStream))
			{
				// optimizedState picks where the product converter finds resources: the external
				// resourceStorage when true, the archive itself when false.
				var productConverter = _createProductConverter(optimizedState ? resourceStorage : archive);
				var loadedState = new SpState
				{
					Product = DeserializeFromStorage<Product>(_productFileName, archive, productConverter)
				};

				// An archive without renderingConfig.json is taken as the older layout, where
				// rendering settings sit inside product.json and no uiConfig.json is read, so
				// UiConfig stays unset until the merge below.
				if (IsStatePrior410(archive))
				{
					loadedState.RenderingConfig = GetRenderingConfigFromStatePrior410(archive, loadedState.Product);
				}
				else
				{
					loadedState.RenderingConfig = DeserializeFromStorage<RenderingConfig>(_renderingFileName, archive, _colorConverter);
					loadedState.UiConfig = DeserializeFromStorage<SpUiConfig>(_uiConfigFileName, archive);
				}

				// Both configs go through Merge with fresh defaults on the archive path, including
				// the unset UiConfig of the older layout.
				loadedState.RenderingConfig = RenderingConfig.Merge(RenderingConfig.GetDefault(), loadedState.RenderingConfig);
				loadedState.UiConfig = SpUiConfig.Merge(SpUiConfig.GetDefault<SpUiConfig>(null), loadedState.UiConfig);

				return loadedState;
			}
		}

		private RenderingConfig GetRenderingConfigFromStatePrior410(BaseArchive stateStorage, Product product)
		{
			// product.json is read a second time, now as ProductRenderingSettings, so only its
			// rendering fields are taken from it.
			var productRenderingSettings = DeserializeFromStorage<StateFileSerializer.ProductRenderingSettings>(_productFileName, stateStorage, _colorConverter);
			return productRenderingSettings.ToRenderConfig(product);
		}

		private bool IsStatePrior410(BaseArchive stateStorage)
		{
			return !stateStorage.FileExists(_renderingFileName);
		}

		// Optimized state of versions a bit older then 4.2.0 doesn't have "product.json" - product data was in root of json state file
		private SpState DeserializeOptimizedStatePrior420(Stream stateStream, ISerializableStorage resourceStorage)
		{
			// A default Json.NET serializer, with the product converter added, reads the whole
			// stream as one Product. The SpState product constructor then supplies default
			// rendering and UI configs.
			var productConverter = Newtonsoft.Json.JsonSerializer.CreateDefault();
			productConverter.Converters.Add(_createProductConverter(resourceStorage));

			return new SpState(productConverter.Deserialize<Product>(stateStream, _textEncoding));
		}

		// Here we check this and return true if this old optimized state is detected
		private static bool IsOptimizedStatePrior410(Stream stateStream)
		{
			if (!stateStream.CanSeek)
				throw new ArgumentException($"{nameof(stateStream)} is not seekable!");

			var prevStreamPosition = stateStream.Position;

			try
			{
				// The reader detects a byte order mark and leaves stateStream open, so disposing
				// it does not close the caller's stream. A first character of '{' means bare JSON;
				// anything else means an archive.
				using (var sr = new StreamReader(stateStream, Encoding.Unicode, true, 1024, true))
				{
					return sr.Read() == '{';
				}
			}
			finally
			{
				// Restoring the position in finally lets the chosen deserializer start at the byte
				// where the peek began, even if Read throws.
				stateStream.Position = prevStreamPosition;
			}
		}

		private static T DeserializeFromStorage<T>(string fileName, ISerializableStorage stateStorage, params JsonConverter[] converters)
		{
			return (T) DeserializeFromStorage(typeof(T), fileName, stateStorage, converters);
		}

		/// <summary>
		/// The whole file is read into a string with _textEncoding before Json.NET parses it with
		/// the given converters.
		/// </summary>
		private static object DeserializeFromStorage(Type type, string fileName, ISerializableStorage stateStorage, params JsonConverter[] converters)
		{
			string result;

			using (var stream = stateStorage.GetReadStream(fileName))
			{
				using (var sr = new StreamReader(stream, _textEncoding))
				{
					result = sr.ReadToEnd();
				}

				return JsonConvert.DeserializeObject(result, type, converters);
			}
		}

		/// <summary>
		/// The field initializers act as defaults for any field missing from the older
		/// product.json, because Json.NET sets only the fields present in the JSON.
		/// </summary>
		private class ProductRenderingSettings
		{
			public class SurfaceRenderingSettings
			{
				public class ProofImageSettings
				{
					[JsonConverter(typeof(FileFormatConverter))]
					public FileFormat FileFormat = FileFormat.Jpeg;

					public bool SafetyLinesEnabled;
					public string CropSafetyLineName = "bleed";

					public bool WatermarkEnabled = true;
					public string WatermarkFontPostScriptName = "ArialMT";
					public float WatermarkFontSize = 35;
					public string WatermarkText = "watermark";

					public bool SpineAndFoldingLinesEnabled = true;

					public bool MockupEnabled = true;
				}

				public bool HiResOutputToSeparateFiles;
				public ProofImageSettings ProofImage = new ProofImageSettings();
				public List<PrintAreaRenderingSettings> PrintAreas = new List<PrintAreaRenderingSettings>();
			}

			public class PrintAreaRenderingSettings
			{
				public class HiResOutputSettings
				{
					public float Dpi = 300;

					[JsonConverter(typeof(FileFormatConverter))]
					public FileFormat FileFormat = FileFormat.Pdf;

					[JsonConverter(typeof(StringEnumConverter))]
					public ColorSpace ColorSpace = ColorSpace.Cmyk;

					[JsonConverter(typeof(StringEnumConverter))]
					public CompressionType Compression = CompressionType.Lzw;

					public int JpegCompressionQuality = 90;

					[JsonConverter(typeof(StringEnumConverter))]
					public FlipType FlipMode;

					public Color BackgroundColor = RgbColor.Transparent;
					public RenderingConfig.PdfMeta PdfMetadata = new RenderingConfig.PdfMeta();
				}

				public HiResOutputSettings HiResOutput = new HiResOutputSettings();
			}

			public List<SurfaceRenderingSettings> Surfaces = new List<SurfaceRenderingSettings>();
			public bool HiResOutputToSeparateFiles;

			/// <summary>
			/// AutoMapper copies members whose names match, so fields here are carried into the
			/// RenderingConfig types only where the names agree.
			/// </summary>
			private static IMapper Mapper = new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<SurfaceRenderingSettings.ProofImageSettings, RenderingConfig.ProofImageRendering>();
				cfg.CreateMap<PrintAreaRenderingSettings.HiResOutputSettings, RenderingConfig.HiResOutputRendering>();
			}).CreateMapper();

			/// <summary>
			/// Pairs product.Surfaces[i] with Surfaces[i], and each surface's print areas with its
			/// PrintAreas list, by index. Results are keyed by the product's surface and print area
			/// names. Surfaces needs at least as many entries as the product has, or the list
			/// indexer throws ArgumentOutOfRangeException. Example: surfaces "front" and "back"
			/// with one print area each give two per-surface entries, each holding one HiResOutput
			/// entry under its print area name.
			/// </summary>
			public RenderingConfig ToRenderConfig(Product product)
			{
				var result = new RenderingConfig
				{
					HiResOutputToSeparateFiles = HiResOutputToSeparateFiles
				};

				for (var surfaceIndex = 0; surfaceIndex < product.Surfaces.Count; surfaceIndex++)
				{
					var acSurface = product.Surfaces[surfaceIndex];
					var spSurface = Surfaces[surfaceIndex];

					// The new SurfaceRendering is stored under the surface name and also kept in
					// partialConfig, which is filled in below.
					var partialConfig = result.PerSurfacePartialConfigs[acSurface.Name] = new RenderingConfig.SurfaceRendering();
					partialConfig.HiResOutputToSeparateFiles = spSurface.HiResOutputToSeparateFiles;
					partialConfig.ProofImage = Mapper.Map<SurfaceRenderingSettings.ProofImageSettings, RenderingConfig.ProofImageRendering>(spSurface.ProofImage);

					for (var printAreaIndex = 0; printAreaIndex < acSurface.PrintAreas.Count; printAreaIndex++)
					{
						var spPrintArea = spSurface.PrintAreas[printAreaIndex];
						var acPrintArea = acSurface.PrintAreas[printAreaIndex];

						partialConfig.HiResOutput[acPrintArea.Name] = Mapper.Map<PrintAreaRenderingSettings.HiResOutputSettings, RenderingConfig.HiResOutputRendering>(spPrintArea.HiResOutput);
					}
				}
				return result;
			}
		}
	}
}
