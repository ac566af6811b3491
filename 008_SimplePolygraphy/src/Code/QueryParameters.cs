/*
 * Builds an editor configuration from a request's query string. The NameValueCollection
 * constructor reads named parameters, parses the JSON-valued ones (surfaces, safety lines, folding
 * lines, spines, rulers, grid, palette, user info) and the typed ones (booleans, enums, a float),
 * and logs and skips most malformed values. Surfaces come from the "surfaces" JSON or, when that
 * yields none, from design, mockup and preview mockup file lists found by GetTemplateFiles.
 * Query-wide defaults are then copied into each surface before the nested parameter classes turn
 * them into SurfaceTemplate objects. Serialize and Deserialize round-trip the public fields as
 * JSON with a color converter resolved from Injector.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using CustomersCanvas.Core.Serialization.Json.Product;
using NLog;
using Autofac;
using Autofac.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SimplePolygraphy.Code.BaseEditor;
using ColorConverter = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter;
using UiConfiguration = SimplePolygraphy.Code.BaseEditor.UiConfiguration;


namespace SimplePolygraphy.Code
{
    /// <summary>
    /// The public fields hold the parsed result. The nullable booleans and enums stay null when a
    /// parameter is absent or cannot be parsed, so null is distinct from an explicit false.
    /// </summary>
    public class QueryParameters
    {
        #region Properties

        public string UserId;
        public string State;
        public string Lang;
        /// <summary>
        /// Holds one template per SurfaceParams, built once all query-wide surface defaults have
        /// been applied.
        /// </summary>
        public SurfaceTemplate[] surfaceTemplates;

        /// <summary>
        /// Built from the safetyLines parameter plus the optional red zero-margin line. The same
        /// parameter objects are also copied into every surface that has no safety lines of its
        /// own.
        /// </summary>
        public SafetyLine[] SafetyLines;

        public bool? ContentShadow;
        public bool? IsAllowDnD;
        public bool? BackgroundButtonEnabled;
        public bool? RotateButtonEnabled;
        public bool? RectEllipseButtonsEnabled;
        public bool? SimpleModeEnabled;
        public bool? RichTextEnabled;
        public bool? IsShowColorPickerPaletteOnly;
        public bool? PublicTabEnabled;
        public bool? VariableItemsEnabled;
        public bool? FFPopupCompatibilityEnabled;
        public bool? GalleryOnly;
        /// <summary>
        /// StringEnumConverter writes the enum member's name to JSON instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public UiConfiguration.Mode? InitialMode;
        public string FinishButtonMode;
        public string CanvasOutsideBackColor;
        public string CanvasColor;
        public string Header;
        public string CustomStyle;

        [JsonConverter(typeof(StringEnumConverter))]
        public ColorSpace? PrintColorSpace;

        /// <summary>
        /// Filled from the RenderExt query parameter. FileFormatConverter controls how it is
        /// written to and read from JSON.
        /// </summary>
        [JsonConverter(typeof(FileFormatConverter))]
        public FileFormat? RenderFileFormat;
        public float? RenderDpi;
        public GridParams Grid;
        public RulersParams Rulers;

        /// <summary>
        /// Deserialized as-is from colorPickerPalette, so the JSON must be an array of string
        /// arrays, for example [["a","b"],["c"]].
        /// </summary>
        public string[][] ColorPickerPalette;

        /// <summary>
        /// Any JSON object is accepted here. Unlike the other JSON parameters, a malformed value
        /// raises ArgumentException instead of being logged.
        /// </summary>
        public Dictionary<string, object> UserInfo;

        /// <summary>
        /// JSON syntax errors are logged at trace level and all other parse failures at warn level.
        /// Readonly field initializers run before the constructor body, so the logger is ready
        /// there.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Used only for surfaces, foldingLines, spines and grid. safetyLines, rulers,
        /// colorPickerPalette and userInfo are deserialized with default settings.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        /// <summary>
        /// The query constructor never reads ExampleName, so it has a value only through direct
        /// assignment or Deserialize.
        /// </summary>
        public string ExampleName;
        public bool IframeApi;
        public string Theme;
        #endregion

        #region Constructors

        /// <summary>
        /// JsonConvert in Deserialize builds instances through this public parameterless
        /// constructor. It runs none of the query parsing, so every field keeps its default until
        /// JSON fills it.
        /// </summary>
        public QueryParameters()
        {
        }

        /// <summary>
        /// Works in a fixed order: surface lists first, then shared surface defaults, then surface
        /// templates, then UI flags, enums, user info, palette, rulers, grid and DPI. It throws
        /// ArgumentNullException for a null query and ArgumentException for a bad folder or bad
        /// userInfo. Exceptions from template creation are not caught here.
        /// </summary>
        public QueryParameters(NameValueCollection query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            UserId = query["userId"];
            // When both keys are present, "state" wins and "stateId" is used only if "state" is
            // absent.
            State = query["state"] ?? query["stateId"];
            Lang = query["lang"];
            // bool.TryParse accepts only "true" or "false" in any case, so values such as "1" or
            // "yes" fall back to false.
            IframeApi = ParseBool(query["iframeApi"], false);
            Theme = query["theme"];
            var surfaceParamsArray = query["surfaces"];
            var surfaceParams = new List<SurfaceParams>();

            if (!string.IsNullOrEmpty(surfaceParamsArray))
            {
                try
                {
                    // A literal "null" produces a null list, which the check below treats like an
                    // empty one.
                    surfaceParams = JsonConvert.DeserializeObject<List<SurfaceParams>>(surfaceParamsArray,
                        _serializerSettings);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize surfaces value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect surfaces value");
                }
            }

            // This branch also runs when "surfaces" is missing, malformed or an empty array. File
            // lists then define the surfaces.
            if (surfaceParams == null || surfaceParams.Count == 0)
            {
                string[] designFiles = GetTemplateFiles(query, SpConfiguration.Instance.DesignFolderPath, "designFolder", "design");
                string[] mockupFiles = GetTemplateFiles(query, SpConfiguration.Instance.MockupFolderPath, "mockupFolder", "mockup");
                // Preview mockups are resolved against the mockup folder path, not a separate base
                // folder.
                string[] previewMockupFiles = GetTemplateFiles(query, SpConfiguration.Instance.MockupFolderPath, "previewMockupFolder", "previewMockup");

                int designFilesCount = designFiles != null ? designFiles.Length : 0;
                int mockupFilesCount = mockupFiles != null ? mockupFiles.Length : 0;
                int previewMockupFilesCount = previewMockupFiles != null ? previewMockupFiles.Length : 0;

                // The longest list sets the surface count. For example, 2 designs, 1 mockup and 0
                // preview mockups give 2 surfaces. ElementAtOrDefault then leaves the second
                // surface with M and Pm set to null.
                int surfaceCount = Math.Max(Math.Max(designFilesCount, mockupFilesCount), previewMockupFilesCount);
                surfaceParams = new List<SurfaceParams>(surfaceCount);

                for (var i = 0; i < surfaceCount; i++)
                {
                    surfaceParams.Add(new SurfaceParams()
                    {
                        D = designFiles != null ? designFiles.ElementAtOrDefault(i) : null,
                        M = mockupFiles != null ? mockupFiles.ElementAtOrDefault(i) : null,
                        Pm = previewMockupFiles != null ? previewMockupFiles.ElementAtOrDefault(i) : null
                    });
                }
            }

            // This is only a default; it is applied to surfaces whose own Fme is null.
            var foregroundMockupEnabled = ParseBool(query["foregroundMockupEnabled"], false);

            var designLocation = query["designLocation"];
            PointF? designLocationVal = null;

            if (!string.IsNullOrEmpty(designLocation))
            {
                try
                {
                    // JavaScriptSerializer fills the PointF's settable properties from a JSON
                    // object such as {"X":10,"Y":20}.
                    designLocationVal = new JavaScriptSerializer().Deserialize<PointF>(designLocation);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize designLocation value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect designLocation value");
                }
            }

            var printArea = query["printArea"];

            RectangleF? printAreaVal = null;

            if (!string.IsNullOrEmpty(printArea))
            {
                try
                {
                    // The JSON must be an object with the RectangleF properties, for example
                    // {"X":0,"Y":0,"Width":100,"Height":50}.
                    printAreaVal = new JavaScriptSerializer().Deserialize<RectangleF>(printArea);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize printArea value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect printArea value");
                }
            }

            var safetyLinesArray = query["safetyLines"];

            var safetyLinesParams = new List<SafetyLineParams>();
            if (!string.IsNullOrEmpty(safetyLinesArray))
            {
                try
                {
                    // For the literal "null", DeserializeObject returns null and AddRange throws
                    // ArgumentNullException. The general handler catches it and logs a warning,
                    // leaving the list empty.
                    safetyLinesParams.AddRange(JsonConvert.DeserializeObject<SafetyLineParams[]>(safetyLinesArray));
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize safetyLines value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect safetyLines value");
                }
            }

            // old version support
            var visiblePrintAreaEnabled = ParseBool(query["visiblePrintAreaEnabled"], false);
            if (visiblePrintAreaEnabled)
            {
                // Appended after any parsed lines, so this red line with margin 0 always comes
                // last in the list.
                safetyLinesParams.Add(new SafetyLineParams()
                {
                    c = "red",
                    m = 0
                });
            }
            // Converts the final list, including any appended line, into the document-level
            // SafetyLines.
            this.SafetyLines = safetyLinesParams.Select(safetyLine => safetyLine.CreateSafetyLine()).ToArray();

            var foldingLinesArray = query["foldingLines"];

            var foldingLinesParams = new List<FoldingLineParams>();
            if (!string.IsNullOrEmpty(foldingLinesArray))
            {
                try
                {
                    // Uses the camel-case settings, unlike safetyLines. A "null" value fails in
                    // AddRange and is logged as a warning.
                    foldingLinesParams.AddRange(JsonConvert.DeserializeObject<FoldingLineParams[]>(foldingLinesArray, _serializerSettings));
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize foldingLines value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect foldingLines value");
                }
            }

            var spinesArray = query["spines"];

            var spineParams = new List<SpineParams>();

            if (!string.IsNullOrEmpty(spinesArray))
            {
                try
                {
                    // Spines parse exactly like folding lines. SpineParams adds only its width and
                    // fill color fields.
                    spineParams.AddRange(JsonConvert.DeserializeObject<SpineParams[]>(spinesArray, _serializerSettings));
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize spines value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect spines value");
                }
            }

            // Apply params to surfaces
            foreach (var s in surfaceParams)
            {
                // Only null fields are filled, so values given per surface in the surfaces JSON
                // override the query-wide ones. An explicit empty array, such as "Sl":[], is not
                // null and therefore keeps that surface free of shared lines.
                if (s.Fme == null)
                {
                    s.Fme = foregroundMockupEnabled;
                }

                if (s.Dl == null && designLocationVal.HasValue)
                {
                    s.Dl = designLocationVal;
                }

                if (s.Pa == null && printAreaVal.HasValue)
                {
                    s.Pa = printAreaVal;
                }

                if (s.Sl == null)
                {
                    // ToArray gives each surface its own array, but the SafetyLineParams objects
                    // inside are the same instances across all surfaces.
                    s.Sl = safetyLinesParams.ToArray();
                }

                if (s.Fl == null)
                {
                    s.Fl = foldingLinesParams.ToArray();
                }

                if (s.S == null)
                {
                    s.S = spineParams.ToArray();
                }
            }

            // Must run after the defaults loop so every template sees the filled-in values.
            surfaceTemplates = surfaceParams.Select(s => s.CreatesSurfaceTemplate()).ToArray();

            Header = query["header"];
            CustomStyle = query["customStyle"];

            // Each flag is null unless its parameter is exactly "true" or "false" in any case.
            BackgroundButtonEnabled = ParseNullableBool(query["backgroundButtonEnabled"]);
            PublicTabEnabled = ParseNullableBool(query["publicTabEnabled"]);
            RotateButtonEnabled = ParseNullableBool(query["rotateButtonEnabled"]);
            RectEllipseButtonsEnabled = ParseNullableBool(query["rectEllipseButtonsEnabled"]);
            SimpleModeEnabled = ParseNullableBool(query["simpleModeEnabled"]);
            RichTextEnabled = ParseNullableBool(query["richTextEnabled"]);
            IsAllowDnD = ParseNullableBool(query["isAllowDnD"]);
            ContentShadow = ParseNullableBool(query["contentShadow"]);
            IsShowColorPickerPaletteOnly = ParseNullableBool(query["isShowColorPickerPaletteOnly"]);
            VariableItemsEnabled = ParseNullableBool(query["variableItemsEnabled"]);
            FFPopupCompatibilityEnabled = ParseNullableBool(query["FFPopupCompatibilityEnabled"]);
            GalleryOnly = ParseNullableBool(query["galleryOnly"]);

            FinishButtonMode = query["finishButton"];
            CanvasOutsideBackColor = query["canvasOutsideBackColor"];
            CanvasColor = query["canvasColor"];

            ColorSpace printColorSpace;
            // Parsing ignores case and also accepts numeric strings. The enum's zero value is
            // rejected, so that member cannot be selected from the query and leaves
            // PrintColorSpace null.
            if (Enum.TryParse(query["printColorSpace"], true, out printColorSpace) && printColorSpace != default(ColorSpace))
            {
                PrintColorSpace = printColorSpace;
            }

            UiConfiguration.Mode initialMode;
            // Unlike PrintColorSpace, the default enum value is accepted here.
            if (Enum.TryParse(query["initialMode"], true, out initialMode))
            {
                InitialMode = initialMode;
            }

            var fileFormatValue = query["RenderExt"];
            if (!string.IsNullOrWhiteSpace(fileFormatValue))
            {
                // A "jpg" extension is rewritten to "jpeg" before the case-insensitive enum parse,
                // so both spellings give the same result.
                if (string.Equals(fileFormatValue, "jpg", StringComparison.InvariantCultureIgnoreCase))
                {
                    fileFormatValue = "jpeg";
                }

                FileFormat fileFormat;
                // As with PrintColorSpace, the zero FileFormat value is rejected and leaves
                // RenderFileFormat null.
                if (Enum.TryParse(fileFormatValue, true, out fileFormat) && fileFormat != default(FileFormat))
                {
                    RenderFileFormat = fileFormat;
                }
            }

            string userInfo = query["userInfo"];
            if (!string.IsNullOrEmpty(userInfo))
            {
                try
                {
                    UserInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(userInfo);
                }
                catch (Exception e)
                {
                    // Only these three exception types are rethrown, wrapped in an
                    // ArgumentException that keeps the original as its inner exception.
                    if (e is ArgumentException || e is InvalidOperationException || e is JsonException)
                    {
                        throw new ArgumentException("Incorrect userInfo value", e);
                    }
                }
            }

            string colorPickerPaletteData = query["colorPickerPalette"];
            if (!string.IsNullOrEmpty(colorPickerPaletteData))
            {
                try
                {
                    ColorPickerPalette =
                        JsonConvert.DeserializeObject<string[][]>(colorPickerPaletteData);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize colorPickerPalette value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect colorPickerPalette value");
                }
            }

            var rulersString = query["rulers"];
            if (!string.IsNullOrWhiteSpace(rulersString))
            {
                try
                {
                    // Read without the camel-case settings. RulersParams applies PointFConverter
                    // to its origin field.
                    Rulers = JsonConvert.DeserializeObject<RulersParams>(rulersString);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize rulers value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect rulers value");
                }
            }

            var gridString = query["grid"];
            if (!string.IsNullOrWhiteSpace(gridString))
            {
                try
                {
                    // A successfully parsed grid replaces the field. A failed parse leaves it
                    // null.
                    this.Grid = JsonConvert.DeserializeObject<GridParams>(gridString, _serializerSettings);
                }
                catch (JsonException e)
                {
                    _logger.Trace(e, "Unable deserialize grid value");
                }
                catch (Exception e)
                {
                    _logger.Warn(e, "Incorrect grid value");
                }
            }

            // Uses the invariant culture, so "300.5" parses the same on any server. An absent or
            // non-numeric value gives null.
            RenderDpi = ParseNullableFloat(query["RenderDpi"]);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Has two modes. With a folder parameter, it lists every file in folderPath combined with
        /// that folder, strips extensions, orders the names by ExplorerComparer.Instance and
        /// prefixes each with the folder parameter. For example, cards/front.psd gives
        /// Path.Combine("cards","front"). Files differing only in extension produce duplicate
        /// entries. Without a folder parameter, it returns the non-blank values of the single and
        /// "_page2" parameters, so the result holds 0, 1 or 2 names.
        /// </summary>
        private static string[] GetTemplateFiles(NameValueCollection query, string folderPath, string folderParamName, string singleTemplateParamName)
        {

            var folderParam = query[folderParamName];
            if (!string.IsNullOrWhiteSpace(folderParam))
            {
                var folder = Path.Combine(folderPath, folderParam);
                // Path.Combine returns folderParam itself when it is absolute, and ".." segments
                // can climb out of folderPath. IsInsideFolder rejects both cases after
                // normalization, as does a folder that does not exist.
                if (!IsInsideFolder(folderPath, folder) || !Directory.Exists(folder))
                {
                    throw new ArgumentException(string.Format("Folder {0} not found", folder));
                }

                // Strip file extension, sort and join with folder path
                return Directory.EnumerateFiles(folder)
                    .Select(Path.GetFileNameWithoutExtension)
                    .OrderBy(f => f, ExplorerComparer.Instance)
                    .Select(f => Path.Combine(folderParam, f)).ToArray();
            }

            // Blank entries are dropped, so when only the "_page2" value is given, it becomes the
            // first and only entry.
            return (new[]
            {
                query[singleTemplateParamName], 
                query[singleTemplateParamName + "_page2"] // Backward compatibility with version 4.3 (2 arrays)
            }).Where(f => !String.IsNullOrWhiteSpace(f)).ToArray();
        }

        /// <summary>
        /// Resolves both paths with Path.GetFullPath, trims trailing separators and compares them
        /// ordinal-ignore-case. An equal path counts as inside. A prefix match must be followed by
        /// a separator, so "C:\data2" is not inside "C:\data". An empty basePath means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(fullPath, baseFullPath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(baseFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the parsed value, or defaultValue for null, empty or anything other than
        /// "true"/"false" in any case.
        /// </summary>
        public static bool ParseBool(string strBool, bool defaultValue)
        {
            bool result;
            if (bool.TryParse(strBool, out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>
        /// Same parsing as ParseBool, but returns null instead of a default so callers can detect
        /// an absent value.
        /// </summary>
        public static bool? ParseNullableBool(string strBool)
        {
            bool result;
            if (bool.TryParse(strBool, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Accepts NumberStyles.Number under the invariant culture, so "72" and "-1.5" parse. Null,
        /// empty and non-numeric text give null.
        /// </summary>
        public static float? ParseNullableFloat(string strFloat)
        {
            float result;
            if (float.TryParse(strFloat, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return null;
        }
        #endregion

        public string Serialize()
        {
            // Writes the public fields, including the nested parameter objects. Private fields
            // such as the logger and settings are skipped by JsonConvert's default contract.
            // ColorManagement must be resolvable from Injector.Instance.
            return JsonConvert.SerializeObject(this, Formatting.None, new ColorConverter(Injector.Instance.Resolve<ColorManagement>()));
        }

        public static QueryParameters Deserialize(string data)
        {
            // Fills fields directly through the parameterless constructor, so none of the
            // query-parsing defaults or surface processing run. MarginConverter is passed in
            // addition to the color converter.
            return JsonConvert.DeserializeObject<QueryParameters>(data,
                new ColorConverter(Injector.Instance.Resolve<ColorManagement>()), new MarginConverter());
        }


        /// <summary>
        /// Describes one surface. Fields come from the "surfaces" JSON or the file lists, and any
        /// left null receive the query-wide defaults in the constructor.
        /// </summary>
        public class SurfaceParams
        {
            public string D;

            public string M;

            public string Pm;

            public bool? Fme;

            public PointF? Dl;

            public RectangleF? Pa;

            public float? W;

            public float? H;

            public SafetyLineParams[] Sl;

            public FoldingLineParams[] Fl;

            public SpineParams[] S;

            /// <summary>
            /// A true Fme puts the mockup and any preview mockup on the "Up" side of the template;
            /// false or null puts them on the "Down" side. Size is set only when W and H are both
            /// positive, so W=100 with H=0 leaves it unset. Line collections are appended only when
            /// non-empty.
            /// </summary>
            public SurfaceTemplate CreatesSurfaceTemplate()
            {
                var surfaceTemplate = new SurfaceTemplate
                {
                    DesignFilename = D,
                    Location = Dl,
                    Area = Pa
                };

                if (Fme != null && (bool)Fme)
                {
                    surfaceTemplate.MockupFileNameUp = M;
                    if (!string.IsNullOrWhiteSpace(Pm))
                    {
                        surfaceTemplate.PreviewMockupsFileNamesUp.Add(Pm);
                    }
                }
                else
                {
                    surfaceTemplate.MockupFileNameDown = M;
                    if (!string.IsNullOrWhiteSpace(Pm))
                    {
                        surfaceTemplate.PreviewMockupsFileNamesDown.Add(Pm);
                    }
                }

                if (W != null && H != null && W > 0 && H > 0)
                {
                    surfaceTemplate.Size = new SizeF((float)W, (float)H);
                }
                if (Sl != null && Sl.Length > 0)
                {
                    surfaceTemplate.SafetyLines.AddRange(Sl.Select(safetyLine => safetyLine.CreateSafetyLine()));
                }

                if (Fl != null && Fl.Length > 0)
                {
                    surfaceTemplate.FoldingLines.AddRange(Fl.Select(foldingLines => foldingLines.CreateFoldingLine()));
                }

                if (S != null && S.Length > 0)
                {
                    surfaceTemplate.Spines.AddRange(S.Select(spines => spines.CreateSpine()));
                }
                return surfaceTemplate;
            }
        }

        public class PenSettings
        {
            public float? W;
            public float? Ds;
            public string C;
            public string Ac;
            public SurfaceTemplate.Pen CreatePen()
            {
                // Starts from the Pen's own defaults, and only supplied values overwrite them.
                var pen = new SurfaceTemplate.Pen();

                if (W != null)
                {
                    pen.Width = (float)W;
                }
                if (Ds != null)
                {
                    pen.DashStep = (float)Ds;
                }
                if (!String.IsNullOrWhiteSpace(C))
                {
                    // Each non-blank color string is parsed by Common.ParseWebColor and wrapped in
                    // an RgbColor.
                    pen.Color = new RgbColor(Common.ParseWebColor(C));
                }
                if (!String.IsNullOrWhiteSpace(Ac))
                {
                    pen.AltColor = new RgbColor(Common.ParseWebColor(Ac));
                }
                return pen;
            }
        }

        public class FoldingLineParams
        {
            public bool? Iv;
            public string M;
            public float? B;
            public PenSettings P;

            /// <summary>
            /// Each optional value is applied only when present, so an empty object yields a
            /// FoldingLine with its own defaults.
            /// </summary>
            public SurfaceTemplate.FoldingLine CreateFoldingLine()
            {
                var foldingLine = new SurfaceTemplate.FoldingLine();
                if (Iv != null)
                {
                    foldingLine.IsVertical = (bool)Iv;
                }

                if (!string.IsNullOrWhiteSpace(M))
                {
                    // Unit.Parse throws on text it cannot read. Because this runs during template
                    // creation in the constructor, that exception is not caught there.
                    var marginValue = Unit.Parse(M, CultureInfo.InvariantCulture);

                    if (marginValue.Type != UnitType.Percentage)
                    {
                        // Non-percentage units keep only the truncated number and become points.
                        // For example, "12.7mm" gives Unit.Point(12) and "2in" gives 2 points.
                        // "10%" stays a percentage.
                        marginValue = Unit.Point((int)marginValue.Value);
                    }

                    foldingLine.Margin = marginValue;
                }
                if (B != null)
                {
                    foldingLine.Bleed = (float)B;
                }
                if (P != null)
                {
                    foldingLine.Pen = P.CreatePen();
                }
                return foldingLine;
            }
        }

        public class SpineParams : FoldingLineParams
        {
            public float? W;
            public string Fc;

            public SurfaceTemplate.Spine CreateSpine()
            {
                // Reuses the folding line parsing, then copies its four results into the Spine, so
                // margin and pen rules are identical.
                var foldingSetting = CreateFoldingLine();
                var spine = new SurfaceTemplate.Spine
                {
                    IsVertical = foldingSetting.IsVertical,
                    Margin = foldingSetting.Margin,
                    Bleed = foldingSetting.Bleed,
                    Pen = foldingSetting.Pen
                };

                if (this.W != null)
                {
                    spine.Width = (float)W;
                }
                // The fill color is parsed the same way as the pen colors.
                if (!string.IsNullOrWhiteSpace(Fc))
                {
                    spine.FillColor = new RgbColor(Common.ParseWebColor(Fc));
                }
                return spine;
            }
        }

        public class SafetyLineParams
        {
            public string n;
            public float? m;
            public string c;
            public string ac;
            public float? s;
            public float? w;

            /// <summary>
            /// Only supplied values overwrite the SafetyLine defaults. Whitespace-only name or
            /// color strings are ignored.
            /// </summary>
            public SafetyLine CreateSafetyLine()
            {
                var safetyLine = new SafetyLine();
                if (!string.IsNullOrWhiteSpace(n))
                {
                    safetyLine.Name = n;
                }

                if (m != null)
                {
                    // Converts the float to a Margin through the explicit cast, as the
                    // visiblePrintAreaEnabled line does with m = 0.
                    safetyLine.Margin = (Margin)m;
                }

                if (!string.IsNullOrWhiteSpace(c))
                {
                    safetyLine.Color = new RgbColor(Common.ParseWebColor(c));
                }

                if (!string.IsNullOrWhiteSpace(ac))
                {
                    safetyLine.AltColor = new RgbColor(Common.ParseWebColor(ac));
                }

                if (s != null)
                {
                    safetyLine.StepPx = (float)s;
                }

                if (w != null)
                {
                    safetyLine.WidthPx = (float)w;
                }

                return safetyLine;
            }
        }

        public class GridParams
        {

            public string Hc;
            public string Vc;
            public float? Sx;
            public float? Sy;
            public float? Gwh;
            public bool? E;

            /// <summary>
            /// Mutates the given config in place, overwriting only fields whose value is not null.
            /// Hc and Vc are checked for null only, so an empty string still replaces the existing
            /// color.
            /// </summary>
            public void FillGridConfig(UiConfiguration.GridConfig config)
            {
                if (Hc != null)
                {
                    config.HorizontalColor = this.Hc;
                }

                if (Vc != null)
                {
                    config.VerticalColor = this.Vc;
                }

                if (Sx != null)
                {
                    config.StepX = this.Sx.Value;
                }

                if (Sy != null)
                {
                    config.StepY = this.Sy.Value;
                }

                if (Gwh != null)
                {
                    config.LineWidthPx = this.Gwh.Value;
                }

                if (E != null)
                {
                    config.Enabled = this.E;
                }
            }
        }


        public class RulersParams
        {
            public bool? e;
            public string u;
            [JsonConverter(typeof(PointFConverter))]
            public PointF o;
            public float? c;

            /// <summary>
            /// Updates and returns the same RulersConfig instance. An unknown unit name is ignored.
            /// </summary>
            public UiConfiguration.RulersConfig FillRulersConfig(UiConfiguration.RulersConfig rulersConfig)
            {
                if (e != null)
                {
                    rulersConfig.Enabled = (bool)e;
                }

                if (!String.IsNullOrWhiteSpace(u))
                {
                    UiConfiguration.RulersConfig.UnitProperty unitPropertyValue;
                    if (Enum.TryParse(u, true, out unitPropertyValue))
                    {
                        rulersConfig.Unit = unitPropertyValue;
                    }
                }

                // PointF.IsEmpty is true when both coordinates are 0, so an origin of (0,0), or an
                // omitted o, leaves the existing origin unchanged.
                if (!o.IsEmpty)
                {
                    rulersConfig.Origin = o;
                }

                if (c != null)
                {
                    rulersConfig.CustomUnitScale = (float)c;
                }

                return rulersConfig;
            }
        }
    }
}
