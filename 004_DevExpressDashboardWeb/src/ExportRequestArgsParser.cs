/*
 * Turns the nested hashtables of a client export request into export settings. ParseExportInfo
 * reads format, mode, file name, viewer size, fonts and per-item client state, and calls
 * ParseExportOptions to build paper, scaling, image, Excel and per-item content options.
 * ParseExportOptions fills PDF and image option objects from the request, then resolves one scale
 * factor and auto-fit page count that it writes into both of them and into the page scaling
 * options. Small string-to-enum helpers map format names and throw NotSupportedException for
 * unknown ones. GetFileFormat and GetContentType then derive the file extension and content type
 * from the resulting FormatOptions.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Service;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.DashboardCommon.Native;

namespace DevExpress.DashboardWeb {
	internal static class ExportRequestArgsParser {
		/// <summary>
		/// Returned by GetFileFormat when the Excel format matches no known case, and kept when an
		/// image format matches none of the three checked.
		/// </summary>
		const String UnknownFileFormat = "unknown";
		/// <summary>
		/// The pdfExportOptions, imageExportOptions and excelExportOptions sub-tables must all be
		/// present whatever the requested format, because their keys are read unconditionally. A
		/// null or empty itemType is treated like GROUP and PAGE by the automatic layout rule
		/// below.
		/// </summary>
		public static DashboardReportOptions ParseExportOptions(string itemType, Hashtable documentOptionsHash, DashboardExportFormat format) {
			Hashtable pdfOptionsHash = (Hashtable)documentOptionsHash["pdfExportOptions"];
			Hashtable imageOptionsHash = (Hashtable)documentOptionsHash["imageExportOptions"];
			Hashtable excelOptionsHash = (Hashtable)documentOptionsHash["excelExportOptions"];
			DashboardPdfExportOptions pdf = new DashboardPdfExportOptions();
			DashboardImageExportOptions image = new DashboardImageExportOptions();

			// Both scale factors are read up front; which one applies depends on the export format
			// below.
			float pdfScale = (float)Convert.ToDouble(pdfOptionsHash["ScaleFactor"]);
			int pdfAutoFitCount = Convert.ToInt32(pdfOptionsHash["AutoFitPageCount"]);
			// Only the exact, case-sensitive value "Landscape" gives landscape; any other value,
			// or a missing key, gives portrait.
			var isLandscapePageLayout = (string)pdfOptionsHash["PageLayout"] == "Landscape";

			pdf.PageLayout = isLandscapePageLayout ? DashboardExportPageLayout.Landscape : DashboardExportPageLayout.Portrait;
			// PaperKind and DocumentScaleMode are parsed ignoring case, while the size-mode enums
			// below are parsed case-sensitively, so client values for those must match member
			// names exactly.
			pdf.PaperKind = (PaperKind)Enum.Parse(typeof(PaperKind), (string)pdfOptionsHash["PaperKind"], true);
			pdf.DocumentScaleMode = (DashboardExportDocumentScaleMode)Enum.Parse(typeof(DashboardExportDocumentScaleMode), (string)pdfOptionsHash["DocumentScaleMode"], true);
			pdf.DashboardAutomaticPageLayout = Convert.ToBoolean(pdfOptionsHash["DashboardAutomaticPageLayout"]);
			pdf.ChartAutomaticPageLayout = Convert.ToBoolean(pdfOptionsHash["ChartAutomaticPageLayout"]);
			pdf.ChartSizeMode = (ChartExportSizeMode)Enum.Parse(typeof(ChartExportSizeMode), (string)pdfOptionsHash["ChartSizeMode"]);
			pdf.GridFitToPageWidth = Convert.ToBoolean(pdfOptionsHash["GridFitToPageWidth"]);
			pdf.GridPrintHeadersOnEveryPage = Convert.ToBoolean(pdfOptionsHash["GridPrintHeadersOnEveryPage"]);
			pdf.PivotPrintHeadersOnEveryPage = Convert.ToBoolean(pdfOptionsHash["PivotPrintHeadersOnEveryPage"]);
			pdf.CardAutoArrangeContent = Convert.ToBoolean(pdfOptionsHash["CardAutoArrangeContent"]);
			pdf.GaugeAutoArrangeContent = Convert.ToBoolean(pdfOptionsHash["GaugeAutoArrangeContent"]);
			pdf.PieAutoArrangeContent = Convert.ToBoolean(pdfOptionsHash["PieAutoArrangeContent"]);
			pdf.TreemapAutomaticPageLayout = Convert.ToBoolean(pdfOptionsHash["TreemapAutomaticPageLayout"]);
			pdf.TreemapSizeMode = (TreemapExportSizeMode)Enum.Parse(typeof(TreemapExportSizeMode), (string)pdfOptionsHash["TreemapSizeMode"]);
			pdf.MapAutomaticPageLayout = Convert.ToBoolean(pdfOptionsHash["MapAutomaticPageLayout"]);
			pdf.MapSizeMode = (MapExportSizeMode)Enum.Parse(typeof(MapExportSizeMode), (string)pdfOptionsHash["MapSizeMode"]);
			pdf.RangeFilterAutomaticPageLayout = Convert.ToBoolean(pdfOptionsHash["RangeFilterAutomaticPageLayout"]);
			pdf.RangeFilterSizeMode = (RangeFilterExportSizeMode)Enum.Parse(typeof(RangeFilterExportSizeMode), (string)pdfOptionsHash["RangeFilterSizeMode"]);

			float imageScale = (float)Convert.ToDouble(imageOptionsHash["ScaleFactor"]); ;
			// Format must be exactly "Png", "Jpg" or "Gif"; anything else makes both image mapping
			// helpers throw NotSupportedException.
			string imageFormat = imageOptionsHash["Format"].ToString();
			image.Format = GetDashboardImageFormat(imageFormat);
			image.Resolution = Convert.ToInt32(imageOptionsHash["Resolution"]);

			// The report options tree starts with paper settings that mirror the PDF ones and
			// empty scaling options; scale, page count and content options are filled in after the
			// rules below. The Excel settings are read for every format, not only Excel.
			DashboardReportOptions opts = new DashboardReportOptions() {
				PageOptions = new PageOptions() {
					PaperOptions = new PaperOptions() {
						PaperKind = pdf.PaperKind,
						Landscape = isLandscapePageLayout,
						UseCustomMargins = false
					},
					ScalingOptions = new ScalingOptions()
				},
				FormatOptions = new FormatOptions() {
					ImageOptions = new ImageExportOptions() {
						Format = GetImageFormat(imageFormat),
						Resolution = image.Resolution
					},
					PdfOptions = new PdfExportOptions(),
					ExcelOptions = new DashboardExcelExportOptions() {
						Format = GetExcelFormat(excelOptionsHash["Format"].ToString()),
						CsvValueSeparator = excelOptionsHash["CsvValueSeparator"].ToString(),
						DashboardStatePosition = (DashboardStateExcelExportPosition)Enum.Parse(typeof(DashboardStateExcelExportPosition), (string)excelOptionsHash["DashboardStatePosition"]),
						ExportFilters = Convert.ToBoolean(excelOptionsHash["ExportFilters"]),
						ExportParameters = Convert.ToBoolean(excelOptionsHash["ExportParameters"])
					}
				}
			};

			// Scale resolution starts from the factor of the requested format: a PDF request with
			// ScaleFactor 0.75 starts at 0.75, while Excel stays at 1.
			float scale = 1f;
			if (format == DashboardExportFormat.Pdf)
				scale = pdfScale;
			if (format == DashboardExportFormat.Image)
				scale = imageScale;

			AutomaticPageOptions autoPageOptions = new AutomaticPageOptions();

			// The PDF DocumentScaleMode decides which scaling input survives, for any format: None
			// drops both, UseScaleFactor keeps only the scale, AutoFitToPagesWidth keeps only the
			// page count. For example, AutoFitToPagesWidth with ScaleFactor 0.75 and
			// AutoFitPageCount 2 ends with scale 1 and count 2.
			switch (pdf.DocumentScaleMode) {
				case DashboardExportDocumentScaleMode.None:
					scale = 1f;
					pdfAutoFitCount = 0;
					break;
				case DashboardExportDocumentScaleMode.UseScaleFactor:
					pdfAutoFitCount = 0;
					break;
				case DashboardExportDocumentScaleMode.AutoFitToPagesWidth:
					scale = 1f;
					break;
			}

			// Automatic page layout applies only to whole-dashboard, group or page exports; it
			// overrides the choices above with scale 1 and no page count, and lets the page fit
			// and rotate instead.
			if (pdf.DashboardAutomaticPageLayout) {
				if (String.IsNullOrEmpty(itemType) || itemType == "GROUP" || itemType == "PAGE") {
					scale = 1f;
					pdfAutoFitCount = 0;
					autoPageOptions.AutoFitToPageSize = true;
					autoPageOptions.AutoRotate = true;
				}
			}

			// The resolved values go into the page scaling options and into both the PDF and image
			// objects, so every consumer sees the same numbers.
			opts.PageOptions.ScalingOptions.ScaleFactor = scale;
			opts.PageOptions.ScalingOptions.AutoFitPageCount = pdfAutoFitCount;
			pdf.AutoFitPageCount = pdfAutoFitCount;
			pdf.ScaleFactor = scale;
			image.ScaleFactor = scale;

			// Item content defaults to no size mode and default arranger and header options; only
			// the item type below changes them.
			ItemContentOptions itemContentOptions = new ItemContentOptions() {
				ArrangerOptions = new ArrangerOptions(),
				HeadersOptions = new HeadersOptions(),
				SizeMode = ItemSizeMode.None
			};

			DocumentContentOptions documentContentOptions = new DocumentContentOptions();

			// Per-item settings come from the PDF sub-table even for image or Excel exports. Item
			// types outside this list, including null, GROUP and PAGE, keep the defaults.
			switch (itemType) {
				case "CHART":
					// The chart size mode string was already parsed as ChartExportSizeMode and is
					// parsed again here as ItemSizeMode, so its value must be a member name of
					// both enums.
					itemContentOptions.SizeMode = (ItemSizeMode)Enum.Parse(typeof(ItemSizeMode), (string)pdfOptionsHash["ChartSizeMode"]);
					autoPageOptions.AutoRotate = pdf.ChartAutomaticPageLayout;
					break;
				case "GRID":
					// A grid either fits the page width or keeps its natural size; no other size
					// mode is reachable for grids.
					itemContentOptions.SizeMode = pdf.GridFitToPageWidth ? ItemSizeMode.FitWidth : ItemSizeMode.None;
					itemContentOptions.HeadersOptions.PrintHeadersOnEveryPage = pdf.GridPrintHeadersOnEveryPage;
					break;
				case "PIVOT":
					itemContentOptions.HeadersOptions.PrintHeadersOnEveryPage = pdf.PivotPrintHeadersOnEveryPage;
					break;
				case "CARD":
					itemContentOptions.ArrangerOptions.AutoArrangeContent = pdf.CardAutoArrangeContent;
					break;
				case "GAUGE":
					itemContentOptions.ArrangerOptions.AutoArrangeContent = pdf.GaugeAutoArrangeContent;
					break;
				case "PIE":
					itemContentOptions.ArrangerOptions.AutoArrangeContent = pdf.PieAutoArrangeContent;
					break;
				case "TREEMAP":
					itemContentOptions.SizeMode = (ItemSizeMode)Enum.Parse(typeof(ItemSizeMode), (string)pdfOptionsHash["TreemapSizeMode"]);
					autoPageOptions.AutoRotate = pdf.TreemapAutomaticPageLayout;
					break;
				case "CHOROPLETHMAP":
				case "GEOPOINTMAP":
				case "BUBBLEMAP":
				case "PIEMAP":
					// All four map kinds share the map size mode and the map layout flag.
					itemContentOptions.SizeMode = (ItemSizeMode)Enum.Parse(typeof(ItemSizeMode), (string)pdfOptionsHash["MapSizeMode"]);
					autoPageOptions.AutoRotate = pdf.MapAutomaticPageLayout;
					break;
				case "RANGEFILTER":
					itemContentOptions.SizeMode = (ItemSizeMode)Enum.Parse(typeof(ItemSizeMode), (string)pdfOptionsHash["RangeFilterSizeMode"]);
					autoPageOptions.AutoRotate = pdf.RangeFilterAutomaticPageLayout;
					break;
				// Custom items always zoom and never auto-rotate, and no client option is read for
				// them.
				case "CUSTOMITEM":
					itemContentOptions.SizeMode = ItemSizeMode.Zoom;
					autoPageOptions.AutoRotate = false;
					break;
			}

			// Title, filter, parameter and state options come from the sub-table of the requested
			// format and are copied into both the document content options and that format's
			// object; Excel exports leave documentContentOptions at its defaults.
			if (format == DashboardExportFormat.Pdf) {
				documentContentOptions.Title = pdfOptionsHash["Title"].ToString();
				documentContentOptions.ShowTitle = Convert.ToBoolean(pdfOptionsHash["ShowTitle"]);
				// ShowTitle is stored as a DefaultBoolean, so an explicit false becomes
				// DefaultBoolean.False rather than Default.
				pdf.ShowTitle = documentContentOptions.ShowTitle ? DefaultBoolean.True : DefaultBoolean.False;
				documentContentOptions.ExportFilters = pdf.ExportFilters = Convert.ToBoolean(pdfOptionsHash["ExportFilters"]);
				documentContentOptions.ExportParameters = pdf.ExportParameters = Convert.ToBoolean(pdfOptionsHash["ExportParameters"]);
				documentContentOptions.IncludeHiddenParameters = pdf.IncludeHiddenParameters = Convert.ToBoolean(pdfOptionsHash["IncludeHiddenParameters"]);
				documentContentOptions.DashboardStatePosition = pdf.DashboardStatePosition = (DashboardStateExportPosition)Enum.Parse(typeof(DashboardStateExportPosition), (string)pdfOptionsHash["DashboardStatePosition"]);
			}

			// Image exports read the same keys except DashboardStatePosition, which stays at its
			// default.
			if (format == DashboardExportFormat.Image) {
				documentContentOptions.Title = imageOptionsHash["Title"].ToString();
				documentContentOptions.ShowTitle = Convert.ToBoolean(imageOptionsHash["ShowTitle"]);
				image.ShowTitle = documentContentOptions.ShowTitle ? DefaultBoolean.True : DefaultBoolean.False;
				documentContentOptions.ExportFilters = image.ExportFilters = Convert.ToBoolean(imageOptionsHash["ExportFilters"]);
				documentContentOptions.ExportParameters = image.ExportParameters = Convert.ToBoolean(imageOptionsHash["ExportParameters"]);
				documentContentOptions.IncludeHiddenParameters = image.IncludeHiddenParameters = Convert.ToBoolean(imageOptionsHash["IncludeHiddenParameters"]);
			}

			// Assigned last, so the objects stored here already carry the scale, page count and
			// content values resolved above.
			opts.FormatOptions.PdfExportOptions = pdf;
			opts.FormatOptions.ImageExportOptions = image;
			opts.DocumentContentOptions = documentContentOptions;
			opts.AutoPageOptions = autoPageOptions;
			opts.ItemContentOptions = itemContentOptions;
			return opts;
		}
		/// <summary>
		/// Format and Mode are parsed ignoring case; if either is missing, Enum.Parse receives the
		/// empty-string fallback and throws ArgumentException. ClientState and its itemsState list
		/// are required because the item loop dereferences them directly.
		/// </summary>
		public static ExportInfo ParseExportInfo(Hashtable exportInfoHash) {
			Hashtable clientStateHash = GetValue<Hashtable>(exportInfoHash, "ClientState", null);
			Hashtable clientSizeHash = GetValue<Hashtable>(clientStateHash, "clientSize", null);
			// Filled by the item loop below after ViewerState already holds this same dictionary,
			// so the items added later appear in the result.
			Dictionary<string, ItemViewerClientState> itemsState = new Dictionary<string, ItemViewerClientState>();
			DashboardExportFormat format = (DashboardExportFormat)Enum.Parse(typeof(DashboardExportFormat), GetValue<string>(exportInfoHash, "Format", String.Empty), true);
			Hashtable documentOptionsHash = GetValue<Hashtable>(exportInfoHash, "DocumentOptions", null);
			// Viewer size and title height are rounded up to whole pixels, and a missing
			// clientSize table gives 0 by 0. Item and group padding are fixed at 5 and 15 rather
			// than read from the request.
			ExportInfo result = new ExportInfo() {
				ExportOptions = ParseExportOptions(GetValue<string>(exportInfoHash, "ItemType", null), documentOptionsHash, format),
				Mode = (DashboardExportMode)Enum.Parse(typeof(DashboardExportMode), GetValue<string>(exportInfoHash, "Mode", String.Empty), true),
				ViewerState = new ViewerState() {
					Size = new System.Drawing.Size(GetCeilingIntValue(clientSizeHash, "width"), GetCeilingIntValue(clientSizeHash, "height")),
					ItemsState = itemsState,
					TitleHeight = GetCeilingIntValue(clientStateHash, "titleHeight"),
					ItemPadding = new DashboardItemPadding(5),
                    GroupPadding = new DashboardItemPadding(15)
				},
				GroupName = GetValue<string>(exportInfoHash, "GroupName", String.Empty)
			};
			// FileName is cast directly, so a missing key yields null. The format is set here
			// because ParseExportOptions never assigns it.
			result.ExportOptions.FileName = (string)exportInfoHash["FileName"];
			result.ExportOptions.FormatOptions.Format = format;
			if (documentOptionsHash != null) {
				// Font info is looked up in the PDF sub-table for PDF exports and in the image
				// sub-table for every other format, including Excel.
				Hashtable formatOptionsHash = format == DashboardExportFormat.Pdf ? (Hashtable)documentOptionsHash["pdfExportOptions"] : (Hashtable)documentOptionsHash["imageExportOptions"];
				Hashtable fontInfoHash = GetValue<Hashtable>(formatOptionsHash, "FontInfo", null);
				if (fontInfoHash != null) {
					ExportFontInfo exportFont = new ExportFontInfo();
					// Convert.ToByte throws OverflowException for values outside 0 to 255. The
					// table is non-null here, so the nullable result always has a value.
					exportFont.GdiCharSet = (byte)ConvertToByte(fontInfoHash, "GdiCharSet");
					exportFont.Name = GetValue<string>(fontInfoHash, "Name", null);
					exportFont.UseCustomFontInfo = GetValue<bool>(fontInfoHash, "UseCustomFontInfo", false);
					result.FontInfo = exportFont.GetDashboardFontInfo();
				}
			}
			if (format == DashboardExportFormat.Pdf) {
				result.ExportOptions.FormatOptions.PdfOptions = new PdfExportOptions();
			}
			// Each entry becomes an ItemViewerClientState keyed by its name. A duplicate name
			// throws ArgumentException from Dictionary.Add, and a missing name uses the empty
			// string as the key.
			foreach (Hashtable itemStateItem in (IEnumerable)clientStateHash["itemsState"]) {
				Hashtable itemMarginHash = GetValue<Hashtable>(itemStateItem, "position", null);
				Hashtable scrollInfoHash = GetValue<Hashtable>(itemStateItem, "scroll", null);
				// When the virtualSize table is absent, the scroll helpers below fall back to the
				// visible data height or width.
				Hashtable virtualSizeHash = (Hashtable)itemStateItem["virtualSize"];
				ArrayList gridSortInfoList = GetValue<ArrayList>(itemStateItem, "sortInfo", null);
				// Positions and sizes are rounded up; for example, left 10.2 and top 3.5 give a
				// margin point of 11, 4.
				System.Drawing.Point viewerItemMargin = new System.Drawing.Point(GetCeilingIntValue(itemMarginHash, "left"), GetCeilingIntValue(itemMarginHash, "top"));
				System.Drawing.Size viewerItemSize = new System.Drawing.Size(GetCeilingIntValue(itemStateItem, "width"), GetCeilingIntValue(itemStateItem, "height"));
				int viewerItemHeaderHeight = GetCeilingIntValue(itemStateItem, "headerHeight");
				// The data area is the item height minus its caption: an item 200 high with a
				// 30-high header gives a viewer area 170 high that starts 30 below the item top.
				int viewerItemDataBoundHeight = viewerItemSize.Height - viewerItemHeaderHeight;
				// The scroll bar size is read once and used for both scrolling directions.
				int headerSize = GetCeilingIntValue(scrollInfoHash, "size");
				ItemViewerClientState viewerItemState = new ItemViewerClientState() {
					ViewerArea = new ClientArea() { Left = viewerItemMargin.X, Top = viewerItemMargin.Y + viewerItemHeaderHeight, Width = viewerItemSize.Width, Height = viewerItemDataBoundHeight },
					CaptionArea = new ClientArea() { Left = viewerItemMargin.X, Top = viewerItemMargin.Y, Width = viewerItemSize.Width, Height = viewerItemHeaderHeight },
				};
				viewerItemState.GridActiveFilterString = GetValue<string>(itemStateItem, "combinedFilter", String.Empty);
				// Sort info is created only when the client sent a list. Two entries with the same
				// dataField throw on Add, and any sortOrder other than "desc" sorts ascending.
				if (gridSortInfoList != null) {
					viewerItemState.GridColumnSortInfo = new Dictionary<string, ColumnSortOrder>();
					foreach (Hashtable gridSortInfoItem in gridSortInfoList) {
						viewerItemState.GridColumnSortInfo.Add(GetValue<string>(gridSortInfoItem, "dataField", String.Empty), GetColumnSortOrder(GetValue<string>(gridSortInfoItem, "sortOrder", String.Empty)));
					}
				}
				// Scrolling state is built only for directions flagged true. The vertical state
				// uses the top offset and topPath with the virtual height, which defaults to the
				// visible data height.
				if (GetValue<bool>(scrollInfoHash, "vertical", false)) {
					viewerItemState.VScrollingState = CreateScrollingState(GetCeilingIntValue(scrollInfoHash, "top"), GetValue<ArrayList>(scrollInfoHash, "topPath", null), GetCeilingIntValue(virtualSizeHash, "height", viewerItemDataBoundHeight), headerSize);
				}
				if (GetValue<bool>(scrollInfoHash, "horizontal", false)) {
					viewerItemState.HScrollingState = CreateScrollingState(GetCeilingIntValue(scrollInfoHash, "left"), GetValue<ArrayList>(scrollInfoHash, "leftPath", null), GetCeilingIntValue(virtualSizeHash, "width", viewerItemSize.Width), headerSize);
				}
				viewerItemState.SpecificState = CreateSpecificState(itemStateItem);
				itemsState.Add(GetValue<string>(itemStateItem, "name", String.Empty), viewerItemState);
			}
			return result;
		}
		/// <summary>
		/// Maps the client's image format name to the GDI+ ImageFormat with case-sensitive
		/// matching; "Jpg" maps to Jpeg.
		/// </summary>
		static ImageFormat GetImageFormat(String stringValue) {
			switch (stringValue) {
				case "Png":
					return ImageFormat.Png;
				case "Jpg":
					return ImageFormat.Jpeg;
				case "Gif":
					return ImageFormat.Gif;
				default:
					throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Accepts the same names as GetImageFormat but returns the dashboard enum, so the two
		/// agree for every accepted input.
		/// </summary>
		static DashboardExportImageFormat GetDashboardImageFormat(String stringValue) {
			switch (stringValue) {
				case "Png":
					return DashboardExportImageFormat.Png;
				case "Jpg":
					return DashboardExportImageFormat.Jpg;
				case "Gif":
					return DashboardExportImageFormat.Gif;
				default:
					throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Accepts Csv, Xls and Xlsx with case-sensitive matching; anything else throws
		/// NotSupportedException.
		/// </summary>
		static ExcelFormat GetExcelFormat(String stringValue) {
			switch (stringValue) {
				case "Csv":
					return ExcelFormat.Csv;
				case "Xls":
					return ExcelFormat.Xls;
				case "Xlsx":
					return ExcelFormat.Xlsx;
				default:
					throw new NotSupportedException();
			}
		}
		/// <summary>
		/// Returns null only when the table is missing; a missing key inside an existing table
		/// converts null to 0.
		/// </summary>
		static Byte? ConvertToByte(Hashtable hashtable, String name) {
			return hashtable != null ? (byte?)Convert.ToByte(hashtable[name]) : null;
		}
		/// <summary>
		/// Derives the file extension from the built format options. Image formats are compared
		/// with Equals against the three known GDI+ formats, and JPEG gives "jpeg" rather than
		/// "jpg". An unlisted export format throws NotSupportedException.
		/// </summary>
		public static String GetFileFormat(FormatOptions opts) {
			String result = UnknownFileFormat;
			DashboardExportFormat format = opts.Format;
			switch (format) {
				case DashboardExportFormat.Pdf:
					result = "pdf";
					break;
				case DashboardExportFormat.Image:
					System.Drawing.Imaging.ImageFormat imageFormat = opts.ImageOptions.Format;
					if (imageFormat.Equals(ImageFormat.Png))
						result = "png";
					if (imageFormat.Equals(ImageFormat.Jpeg))
						result = "jpeg";
					if (imageFormat.Equals(ImageFormat.Gif))
						result = "gif";
					break;
				case DashboardExportFormat.Excel:
					switch (opts.ExcelOptions.Format) {
						case ExcelFormat.Xls:
							result = "xls";
							break;
						case ExcelFormat.Xlsx:
							result = "xlsx";
							break;
						case ExcelFormat.Csv:
							result = "csv";
							break;
						default:
							result = UnknownFileFormat;
							break;
					}
					break;
				default:
					throw new NotSupportedException();
			}
			return result;
		}
		/// <summary>
		/// Builds a MIME-style type from the extension: a png image export gives "image/png", while
		/// PDF and Excel use the application prefix, as in "application/pdf".
		/// </summary>
		public static String GetContentType(String fileFormat, DashboardExportFormat format) {
			string contentType = format == DashboardExportFormat.Image ? "image" : "application";
			return String.Format("{0}/{1}", contentType, fileFormat);
		}
		private static ColumnSortOrder GetColumnSortOrder(string columnSortOrder) {
			return columnSortOrder == "desc" ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
		}
		/// <summary>
		/// A row path, when sent, takes precedence and leaves PositionRatio unset. Otherwise the
		/// offset becomes a fraction of the virtual size, so top 150 in content 600 high gives
		/// 0.25. A virtual size of 0 yields NaN or infinity instead of throwing, because the
		/// division is done in double.
		/// </summary>
		static ScrollingState CreateScrollingState(int scrollTop, ArrayList scrollPath, int virtualSize, int scrollBarSize) {
			ScrollingState scrollingState = new ScrollingState() { VirtualSize = virtualSize, ScrollBarSize = scrollBarSize };
			if (scrollPath != null) {
				scrollingState.PositionListSourceRow = scrollPath.ToArray();
			} else {
				scrollingState.PositionRatio = (double)scrollTop / (double)virtualSize;
			}
			return scrollingState;
		}
		/// <summary>
		/// Collects type-specific state into a dictionary under fixed key names, adding entries
		/// only for each sub-table the client sent. Card margin and layout values are stored as raw
		/// objects without conversion.
		/// </summary>
		static Dictionary<string, object> CreateSpecificState(Hashtable itemStateHash) {
			Hashtable cardMarginHash = GetValue<Hashtable>(itemStateHash, "itemMargin", null);
			Hashtable viewportHash = GetValue<Hashtable>(itemStateHash, "viewport", null);
			Hashtable columnsWidthHash = GetValue<Hashtable>(itemStateHash, "widthOptions", null);
			Hashtable chartViewportHash = GetValue<Hashtable>(itemStateHash, "chartViewport", null);
			Hashtable customItemExportInfoHash = GetValue<Hashtable>(itemStateHash, "customItemExportInfo", null);
			Hashtable layoutMeasurementHash = GetValue<Hashtable>(itemStateHash, "layoutMeasurement", null);
			Dictionary<string, object> result = new Dictionary<string, object>();
			
			if(layoutMeasurementHash != null) {
				result.Add("LayoutCardMargin", layoutMeasurementHash["margin"]);
				result.Add("LayoutCardContentPadding", layoutMeasurementHash["contentPadding"]);
			}
			if (cardMarginHash != null) {
				result.Add("CardMarginX", cardMarginHash["width"]);
				result.Add("CardMarginY", cardMarginHash["height"]);
			}
			if (viewportHash != null) {
				result.Add("MapViewportState", new MapViewportState() {
					BottomLatitude = Helper.ConvertToDouble(viewportHash["BottomLatitude"]),
					TopLatitude = Helper.ConvertToDouble(viewportHash["TopLatitude"]),
					LeftLongitude = Helper.ConvertToDouble(viewportHash["LeftLongitude"]),
					RightLongitude = Helper.ConvertToDouble(viewportHash["RightLongitude"]),
					CenterPointLatitude = Helper.ConvertToDouble(viewportHash["CenterPointLatitude"]),
					CenterPointLongitude = Helper.ConvertToDouble(viewportHash["CenterPointLongitude"])
				});
			}
			// The column width mode and each column's width type are parsed ignoring case.
			// columnsOptions must be present whenever widthOptions is, because the loop iterates
			// it directly.
			if (columnsWidthHash != null) {
				WidthOptions widthOptions = new WidthOptions();
				widthOptions.Mode = (GridColumnWidthMode)Enum.Parse(typeof(GridColumnWidthMode), GetValue<string>(columnsWidthHash, "mode", String.Empty), true);
				ArrayList columnsOptionsList = (ArrayList)columnsWidthHash["columnsOptions"];
				foreach (Hashtable columnsOptionsItem in columnsOptionsList) {
					widthOptions.ColumnsOptions.Add(new ColumnWidthOptions() {
						Weight = Helper.ConvertToDouble(columnsOptionsItem["weight"]),
						WidthType = (GridColumnFixedWidthType)Enum.Parse(typeof(GridColumnFixedWidthType), GetValue<string>(columnsOptionsItem, "widthType", String.Empty), true)
					});
				}
				result.Add("ColumnsWidthOptionsState", widthOptions);
			}

			// Chart axis bounds are stored as the raw lists sent by the client, or null when a
			// bound is missing.
			if(chartViewportHash != null) {
				result.Add("ChartAxisXMinValue", GetValue<ArrayList>(chartViewportHash, "min", null));
				result.Add("ChartAxisXMaxValue", GetValue<ArrayList>(chartViewportHash, "max", null));
			}

			if (customItemExportInfoHash != null) {
				result.Add("CustomItemImage", GetValue<string>(customItemExportInfoHash, "image", null));
			}

			return result;
		}
		/// <summary>
		/// Unboxes by direct cast, so a value of another type throws InvalidCastException, for
		/// example a boolean sent as a string for a bool key.
		/// </summary>
		static TValue GetValue<TValue>(object obj, TValue defaultValue) {
			return obj != null ? (TValue)obj : defaultValue;
		}
		static TValue GetValue<TValue>(Hashtable hashtable, String name, TValue defaultValue) {
			return hashtable != null ? GetValue<TValue>(hashtable[name], defaultValue) : defaultValue;
		}
		static int GetCeilingIntValue(Hashtable hashtable, String name) {
			return GetCeilingIntValue(hashtable, name, 0);
		}
		/// <summary>
		/// Rounds any numeric value up to an int. The default is used only when the table itself is
		/// missing; a missing key in a present table converts null to 0.
		/// </summary>
		static int GetCeilingIntValue(Hashtable hashtable, String name, int defaultValue) {
			return hashtable != null ? (int)Math.Ceiling(Convert.ToDouble(hashtable[name])) : defaultValue;
		}
	}
}
