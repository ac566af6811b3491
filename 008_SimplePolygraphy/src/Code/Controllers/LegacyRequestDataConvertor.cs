/*
 * Turns a LegacyRequestData, whose QueryParameters hold the old flat option set, into the current
 * RequestData. Convert deserializes those parameters once and hands them to two builders:
 * GetConfig maps individual options onto a nested JObject of canvas, rendering and widget
 * settings, and GetProductDefinition turns the legacy surface templates into a ProductDefinition.
 * A surface with neither a design file nor a print area stops the conversion with a 400
 * CcHttpResponseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.EditorInit;
using SimplePolygraphy.Code.IframeApiModel;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace SimplePolygraphy.Code.Controllers
{
    public static class LegacyRequestDataConvertor
    {
        public static RequestData Convert(LegacyRequestData value)
        {
            var result = new RequestData();

            var parameters = QueryParameters.Deserialize(value.QueryParameters);
            result.UserId = parameters.UserId;
            result.UserInfo = parameters.UserInfo;
            result.ProductDefinition = GetProductDefinition(parameters.surfaceTemplates, parameters.SafetyLines);
            result.ConfigFromApi = GetConfig(parameters);

            // A single legacy state becomes a one-element States array; without one, States stays
            // unset.
            if (parameters.State != null)
            {
                result.States = new[] {parameters.State};
            }

            result.ExampleName = parameters.ExampleName;
            result.GalleryOnly = parameters.GalleryOnly;

            return result;
        }

        /// <summary>
        /// Options left null are simply not written, so the editor's own defaults apply; the
        /// canvas, rendering and widgets objects, and the FinishButton, ObjectInspector,
        /// LeftToolbar, ColorPicker and GalleryDialog widget objects, are always present even when
        /// empty.
        /// </summary>
        private static JObject GetConfig(QueryParameters parameters)
        {
            var config = new JObject();
            config.Add("canvas", new JObject());
            // Each child is added and then read back, so the local variable is the very JObject
            // inside config and later Adds on it fill the output tree.
            var canvas = config.GetValue("canvas") as JObject;
            config.Add("rendering", new JObject());
            var rendering = config.GetValue("rendering") as JObject;
            config.Add("widgets", new JObject());
            var widgets = config.GetValue("widgets") as JObject;

            if (parameters.CustomStyle != null) config.Add("customStyle", parameters.CustomStyle);
            if (parameters.InitialMode != null) config.Add("initialMode", parameters.InitialMode.ToString());
            // An explicit InitialMode wins; SimpleModeEnabled is only a fallback, true giving
            // "Simple" and false "Advanced". The null check also matters because JObject.Add
            // throws when the property name already exists.
            if (config["initialMode"] == null && parameters.SimpleModeEnabled != null)
            {
                config.Add("initialMode", parameters.SimpleModeEnabled.Value ? "Simple" : "Advanced");
            }

            if (parameters.Lang != null)
            {
                config.Add("defaultLanguage", parameters.Lang);
            }

            if (parameters.GalleryOnly != null)
            {
                config.Add("galleryOnly", parameters.GalleryOnly);
            }

            if (parameters.Grid != null)
            {
                // Copies the six grid fields as they are, without checking or converting them.
                config.Add("grid", new JObject());
                var grid = config.GetValue("grid") as JObject;
                grid.Add("horizontalColor", parameters.Grid.Hc);
                grid.Add("verticalColor", parameters.Grid.Vc);
                grid.Add("stepX", parameters.Grid.Sx);
                grid.Add("stepY", parameters.Grid.Sy);
                grid.Add("lineWidthPx", parameters.Grid.Gwh);
                grid.Add("enabled", parameters.Grid.E);
            }

            if (parameters.ContentShadow != null) canvas.Add("shadowEnabled", parameters.ContentShadow);
            if (parameters.CanvasOutsideBackColor != null) canvas.Add("containerColor", parameters.CanvasOutsideBackColor);
            if (parameters.CanvasColor != null) canvas.Add("color", parameters.CanvasColor);

            // Rulers nests an origin object under canvas.rulers, giving canvas.rulers.origin.X and
            // Y.
            if (parameters.Rulers != null)
            {
                canvas.Add("rulers", new JObject());
                var rulers = canvas.GetValue("rulers") as JObject;
                rulers.Add("enabled", parameters.Rulers.e);
                rulers.Add("unit", parameters.Rulers.u);
                rulers.Add("origin", new JObject());
                var origin = rulers.GetValue("origin") as JObject;
                origin.Add("X", parameters.Rulers.o.X);
                origin.Add("Y", parameters.Rulers.o.Y);
            }

            // Enum and number options are stored as their ToString text, so hiResOutputDpi is a
            // string such as "300", not a number.
            if (parameters.PrintColorSpace != null) rendering.Add("hiResOutputColorSpace", parameters.PrintColorSpace.ToString());
            if (parameters.RenderFileFormat != null) rendering.Add("hiResOutputFileFormat", parameters.RenderFileFormat.ToString());
            if (parameters.RenderDpi != null) rendering.Add("hiResOutputDpi", parameters.RenderDpi.ToString());

            widgets.Add("FinishButton", new JObject());
            var finishButtonConfig = widgets.GetValue("FinishButton") as JObject;
            if (parameters.FinishButtonMode != null) finishButtonConfig.Add("mode", parameters.FinishButtonMode.ToString());

            widgets.Add("ObjectInspector", new JObject());
            var objectInspectorConfig = widgets.GetValue("ObjectInspector") as JObject;
            if (parameters.BackgroundButtonEnabled != null) objectInspectorConfig.Add("bgItemEnabled", parameters.BackgroundButtonEnabled);
            if (parameters.VariableItemsEnabled != null) objectInspectorConfig.Add("variableItemsEnabled", parameters.VariableItemsEnabled);

            widgets.Add("LeftToolbar", new JObject());
            var leftPanelInspectorConfig = widgets.GetValue("LeftToolbar") as JObject;
            // One legacy flag drives both the rectangle and the ellipse button.
            if (parameters.RectEllipseButtonsEnabled != null)
            {
                leftPanelInspectorConfig.Add("rectangleButtonEnabled", parameters.RectEllipseButtonsEnabled);
                leftPanelInspectorConfig.Add("ellipseButtonEnabled", parameters.RectEllipseButtonsEnabled);
            }

            if (parameters.RichTextEnabled != null)
            {
                leftPanelInspectorConfig.Add("richTextButtonEnabled", parameters.RichTextEnabled);
            }

            // Drag-and-drop goes into the ObjectInspector settings, not LeftToolbar, even though
            // it is set after the toolbar block.
            if (parameters.IsAllowDnD.HasValue) objectInspectorConfig.Add("dndEnabled", parameters.IsAllowDnD);

            widgets.Add("ColorPicker", new JObject());
            var colorPickerConfig = widgets.GetValue("ColorPicker") as JObject;
            if (parameters.IsShowColorPickerPaletteOnly.HasValue) colorPickerConfig.Add("showPaletteOnly", parameters.IsShowColorPickerPaletteOnly);
            if (parameters.ColorPickerPalette != null)
            {
                var palette = new JArray();
                // Each palette entry is wrapped in its own nested JArray, so the palette becomes
                // an array of arrays rather than a flat list.
                foreach (var color in parameters.ColorPickerPalette)
                {
                    palette.Add(new JArray(color));
                }
                colorPickerConfig.Add("palette", palette);
            }

            widgets.Add("GalleryDialog", new JObject());
            var galleryDialogConfig = widgets.GetValue("GalleryDialog") as JObject;
            if (parameters.PublicTabEnabled != null) galleryDialogConfig.Add("publicTabEnabled", parameters.PublicTabEnabled);

            if (parameters.Theme != null) config.Add("theme", parameters.Theme);

            return config;
        }

        private static ProductDefinition GetProductDefinition(CustomersCanvas.Core.Convert.SurfaceTemplate[] surfaceTemplates,
            CustomersCanvas.Core.Model.SafetyLine[] safetyLines)
        {
            // No legacy surfaces means no product definition at all, so the result's
            // ProductDefinition stays null.
            if (surfaceTemplates == null)
            {
                return null;
            }
            var productDefinition = new ProductDefinition();
            if (safetyLines != null)
            {
                productDefinition.DefaultSafetyLines = safetyLines;
            }

            // The unqualified SurfaceTemplate here is a different type from the
            // CustomersCanvas.Core.Convert one in the parameter; each legacy surface becomes one
            // new surface at the same index.
            var surfaces = new SurfaceTemplate[surfaceTemplates.Length];
            for (var i = 0; i < surfaceTemplates.Length; i++)
            {
                var st = surfaceTemplates[i];
                // Mockup is always created, so with no file names Up and Down are left unset
                // rather than the whole mockup being null.
                surfaces[i] = new SurfaceTemplate
                {
                    FoldingLines = st.FoldingLines,
                    Mockup = new MockupTemplate(),
                    Spines = st.Spines
                };
                if (st.MockupFileNameUp != null)
                {
                    surfaces[i].Mockup.Up = st.MockupFileNameUp;
                }
                if (st.MockupFileNameDown != null)
                {
                    surfaces[i].Mockup.Down = st.MockupFileNameDown;
                }

                // The number of preview mockups is the longer of the two name lists; the shorter
                // list is padded with null by ElementAtOrDefault, so 2 down names and 3 up names
                // give 3 mockups, the third with Down null.
                var qty = 0;
                if (st.PreviewMockupsFileNamesDown != null)
                {
                    qty = st.PreviewMockupsFileNamesDown.Count;
                }

                if (st.PreviewMockupsFileNamesUp != null)
                {
                    qty = Math.Max(qty, st.PreviewMockupsFileNamesUp.Count);
                }
                var previewMockups = new List<MockupTemplate>(qty);
                for (var j = 0; j < qty; j++)
                {
                    previewMockups.Add(new MockupTemplate
                    {
                        Down = st.PreviewMockupsFileNamesDown?.ElementAtOrDefault(j),
                        Up = st.PreviewMockupsFileNamesUp?.ElementAtOrDefault(j)
                    });
                }
                surfaces[i].PreviewMockups = previewMockups;

                // Blank or whitespace-only names count as missing here.
                if (string.IsNullOrWhiteSpace(st.DesignFilename) && !st.Area.HasValue)
                {
                    throw ControllerHelper.CreateHttpResponseException(
                        "Design filename and print area cannot be undefined together.",
                        HttpStatusCode.BadRequest);
                }

                BasePrintAreaDefinition printArea;
                // A design file takes priority over Area when both are given; Area is only used,
                // via .Value, once the check above has proved it has a value.
                if (!string.IsNullOrWhiteSpace(st.DesignFilename))
                {
                    printArea = new PrintAreaTemplate
                    {
                        DesignFile = st.DesignFilename,
                        DesignLocation = st.Location
                    };
                }
                else
                {
                    printArea = new PrintAreaDefinition
                    {
                        Bounds = st.Area.Value,
                    };
                }
                // Per-surface safety lines go on the single print area, separate from the
                // DefaultSafetyLines set on the product definition.
                printArea.SafetyLines = st.SafetyLines;

                // Each converted surface has exactly one print area.
                surfaces[i].PrintAreas = new[] {printArea};
            }

            productDefinition.Surfaces = surfaces;

            return productDefinition;
        }
    }
}
