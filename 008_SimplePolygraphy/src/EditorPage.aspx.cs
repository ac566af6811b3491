/*
 * Code-behind of the editor page: it picks a master page from route data, sets up the canvas
 * viewer control and turns query-string values into QueryParameters that the markup reads. The
 * steps follow the page life cycle: PreInit sets the default master and runs the handler for the
 * route key, PreLoad styles the canvas viewer, Load may apply an example's parameters, and
 * LoadComplete parses the query string, builds the theme bundles and fills the widget templates.
 * Bad route or query data ends the response with an HTML message and a 400 or 404 status.
 * Properties such as BootstrapConfigJson, GetBundleUrl and ToJsString supply values for the
 * markup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SimplePolygraphy.Code;

namespace SimplePolygraphy
{
    public partial class EditorPage : System.Web.UI.Page
    {
        /// <summary>
        /// Stays empty unless the query string carries a non-empty header.
        /// </summary>
        protected string HtmlTitle = "";

        /// <summary>
        /// Maps a route value name to its handler; HandlePageRoutingData calls the handler of the
        /// first route value whose name is listed here.
        /// </summary>
        private readonly Dictionary<string, Action<string>> _routeHandlers;
        private QueryParameters _parameters;
        private static string _widgetTemplates;

        public EditorPage()
        {
            _routeHandlers = new Dictionary<string, Action<string>>
            {
                { "pageName", PagesRouteHandler },
                { "exampleName", ExampleRouteHandler },
            };
        }

        protected override void OnPreInit(EventArgs e)
        {
            // The default master is set before routing so that a page route can replace it.
            // App-relative: Mono resolves a relative master path against the route URL, not the page.
            // MasterPageFile can only be changed during PreInit.
            MasterPageFile = "~/Master/Standalone.Master";
            HandlePageRoutingData();
            base.OnPreInit(e);
        }

        protected override void OnPreLoad(EventArgs e)
        {
            // Applied on every request before Load, so the control has its settings before any
            // Load handler runs.
            ConfigureCanvasViewer();
            base.OnPreLoad(e);
        }

        protected override void OnLoadComplete(EventArgs e)
        {
            // Without a query string, Parameters stays as an example route set it or falls back to
            // the empty default.
            if (Request.QueryString.HasKeys())
            {
                try
                {
                    var parameters = new QueryParameters(Request.QueryString);
                    SetHtmlTitle(parameters.Header);
                    SetCustomStyle(parameters.CustomStyle);
                    // Must be set before GetBundleUrl, which reads the theme from Parameters;
                    // since LoadComplete follows Load, these values replace any an example route
                    // set.
                    Parameters = parameters;
                    // The theme's bundles are built here, so that a wrong theme gives the page's error before it renders.
                    GetBundleUrl("styles");
                }
                catch (Exception ex)
                {
                    // Any error from parsing, the custom style or the theme becomes a 400 response
                    // carrying the exception text.
                    DoErrorResponse(400, ex.Message);
                }
            }

            this.WidgetTemplates.Text = TemplatesFileContent;

            base.OnLoadComplete(e);
        }

        private void HandlePageRoutingData()
        {
            // When no route value name has a handler, FirstOrDefault returns the default pair,
            // whose Key is null.
            var route = RouteData.Values.FirstOrDefault(p => _routeHandlers.ContainsKey(p.Key));
            if (route.Key == null)
            {
                DoErrorResponse(400, "Bad route data");
                return;
            }

            // The route value is cast to string and passed as is.
            _routeHandlers[route.Key]((string)route.Value);
        }

        /// <summary>
        /// Sets canvas options and the CSS classes the canvas gives its toolbar buttons, violation
        /// icons and quality-change bars.
        /// </summary>
        private void ConfigureCanvasViewer()
        {
            CanvasViewer.ExcludeScripts = true;
            CanvasViewer.Canvas.PreviewColorManagementEnabled = true;
            CanvasViewer.Canvas.MultipleSelectionEnabled = true;

            CanvasViewer.Canvas.PlaceholderButtonGroupCssClass = "btn-group";
            CanvasViewer.Canvas.DeleteAndEditButtonGroupCssClass = "cc-delete-and-edit-btn-group btn-group";
            CanvasViewer.Canvas.HandleButtonCssClass = "cc-icon-placeholder-handle";
            CanvasViewer.Canvas.SelectToolbarButtonCssClass = "cc-icon-item-toolbar-select btn btn-default";
            CanvasViewer.Canvas.DeleteToolbarButtonCssClass = "cc-icon-item-toolbar-delete btn btn-default";
            CanvasViewer.Canvas.EditToolbarButtonCssClass = "cc-icon-item-toolbar-edit btn btn-default";
            CanvasViewer.Canvas.SelectImageButtonCssClass = "btn btn-primary btn-raised cc-icon-select-image";
            CanvasViewer.Canvas.SelectBarcodeButtonCssClass = "btn btn-primary btn-raised cc-icon-select-barcode";
            CanvasViewer.Canvas.DoneButtonCssClass = "btn btn-primary btn-raised cc-icon-check-image";
            CanvasViewer.Canvas.BigButtonGroupCssClass = "cc-big-btn-group";

            CanvasViewer.Canvas.ViolationWarningButtonCssClass = "cc-violation-icon";
            CanvasViewer.Canvas.GoodViolationIconCssClass = "cc-violation-icon-good";
            CanvasViewer.Canvas.WarningViolationIconCssClass = "cc-violation-icon-warning";
            CanvasViewer.Canvas.BadViolationIconCssClass = "cc-violation-icon-bad";

            CanvasViewer.Canvas.QualityChangeContainerCssClass = "cc-quality-change-container";
            CanvasViewer.Canvas.QualityChangeScaleBarCssClass = "cc-quality-change-scale-bar";
            CanvasViewer.Canvas.QualityBadToWarningChangeScaleBarCssClass = "cc-bad-to-warning";
            CanvasViewer.Canvas.QualityWarningToGoodChangeScaleBarCssClass = "cc-warning-to-good";
            CanvasViewer.Canvas.QualityBadToGoodChangeScaleBarCssClass = "cc-bad-to-good";
            CanvasViewer.Canvas.QualityNoAnimationChangeScaleBarCssClass = "cc-no-animation";
            CanvasViewer.Canvas.QualityChangeInfoBarCssClass = "cc-quality-change-info-bar";
            CanvasViewer.Canvas.ViolationContainerCssClass = "cc-violation-container";
        }

        private void PagesRouteHandler(string pageName)
        {
            // Matching ignores case, so "IFrame" or "ParameterizedIframe" selects the iframe
            // master, and any other name ends with 404.
            switch (pageName.ToLowerInvariant())
            {
                case "parameterizediframe":
                case "iframe":
                    MasterPageFile = "~/Master/IFrame.Master";
                    break;
                case "standalone":
                    MasterPageFile = "~/Master/Standalone.Master";
                    break;
                default:
                    DoErrorResponse(404, $"Unknown page \"{pageName}\"");
                    return;
            }
        }

        /// <summary>
        /// Called during PreInit, it defers setting Parameters to the Load event, with the example
        /// name as the only value set.
        /// </summary>
        private void ExampleRouteHandler(string exampleName)
        {
            Load += (sender, args) =>
            {
                Parameters = new QueryParameters { ExampleName = exampleName };
            };
        }

        private void DoErrorResponse(int statusCode, string pageMessage)
        {
            // The message is HTML-encoded, so a page name such as <x> shows as text, and
            // Response.End stops the rest of the page.
            Response.StatusCode = statusCode;
            Response.Output.WriteLine("<h1>{0}</h1>", HttpUtility.HtmlEncode(pageMessage));
            Response.End();
        }

        private void SetHtmlTitle(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                HtmlTitle = title;
            }
        }

        /// <summary>
        /// Points the link at a file under ~/Configuration/customCss, adding ".css" when the name
        /// ends in neither "css" nor "less", case ignored: "dark" becomes dark.css while
        /// "print.less" is kept, and the path is made absolute from the application root. A blank
        /// value leaves the link unchanged.
        /// </summary>
        private void SetCustomStyle(string customCss)
        {
            if (string.IsNullOrWhiteSpace(customCss))
            {
                return;
            }

            if (!customCss.EndsWith("css", StringComparison.InvariantCultureIgnoreCase)
                && !customCss.EndsWith("less", StringComparison.InvariantCultureIgnoreCase))
            {
                //If we ended up here, HTML standard <link> type is used. Since then we should add extencion.
                customCss += ".css";
            }

            CustomStyle.Href = VirtualPathUtility.ToAbsolute("~/Configuration/customCss/" + customCss);
        }

        protected QueryParameters Parameters
        {
            // Creates an empty QueryParameters on first read when none was assigned.
            get => _parameters ?? (_parameters = new QueryParameters());
            set => _parameters = value;
        }

        /// <summary>
        /// Reads the file named by SpConfiguration on every access and stores the text in the
        /// static field.
        /// </summary>
        protected string TemplatesFileContent => _widgetTemplates =
            File.ReadAllText(SpConfiguration.Instance.WidgetsTemplatesBundleFile);

        /// <summary>
        /// Returns a single-quoted JavaScript literal for inline scripts; any "&lt;/script&gt;"
        /// left after encoding gets a backslash before its slash so it does not close the
        /// surrounding script element.
        /// </summary>
        protected static string ToJsString(string str)
        {
            return string.Format("'{0}'", HttpUtility.JavaScriptStringEncode(str).Replace("</script>", "<\\/script>"));
        }

        /// <summary>
        /// Falls back to the application's root virtual path when UrlUtil returns null.
        /// </summary>
        protected string AppUrl => UrlUtil.GetApplicationUrl() ?? VirtualPathUtility.ToAbsolute("~");

        /// <summary>
        /// Serialized with camel-case names, e.g. CanvasContainerId becomes canvasContainerId;
        /// UseApp is true unless the parameters request the iframe API.
        /// </summary>
        protected string BootstrapConfigJson => JsonConvert.SerializeObject(new
        {
            CamanUrl = CamanUrl,
            JcropUrl = JcropUrl,
            MasonryUrl = MasonryUrl,
            ResourcesBaseUrl = ResourcesBaseUrl,
            AppUrl = AppUrl,
            EditorContainerId = editorRoot.ClientID,
            CanvasContainerId = CanvasViewer.ClientID,
            Parameters = Parameters.Serialize(),
            UseApp = !Parameters.IframeApi,
            Debug = DebugConfiguration
        }, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });

        /// <summary>
        /// Falls back to "MDLight" when the parameters name no theme.
        /// </summary>
        private string EditorTheme => Parameters.Theme ?? "MDLight";

        /// <summary>
        /// The first call for a theme builds and registers its bundles through
        /// BundleConfig.GetBundleUrl.
        /// </summary>
        protected string GetBundleUrl(string name)
        {
            return BundleConfig.GetBundleUrl(name, EditorTheme);
        }


        private string ResourcesBaseUrl => UrlUtil.GetFullUrl("Resources/");

        /// <summary>
        /// Kan användas i master-sidor för att lägga till en script-fil i javascript sammanställningen.
        /// </summary>
        /// <param name="scriptUrl">Script url som används i dynamisk sammanställning. För EPI-Template använder <see cref="UrlUtil.GetApplicationUrl(string)"/> (${Configuration.Editor.Template.EditorUrl}/...) </param>
        public void SetAddScript(string scriptUrl)
        {
            // Each call appends one script element, so scripts render in call order.
            AddScript.Text += string.Format("<script src = \"{0}\"></script>\n", scriptUrl);
        }

        /// <summary>
        /// Always false, so the library paths below end in ".min".
        /// </summary>
        private bool DebugConfiguration => false;

        /// <summary>
        /// Returns the path without file extension, here "Libs/jquery/jcrop/jquery.Jcrop.min" while
        /// DebugConfiguration is false.
        /// </summary>
        private string JcropUrl
        {
            get
            {
                var file = "Libs/jquery/jcrop/jquery.Jcrop";
                if (!DebugConfiguration)
                {
                    file += ".min";
                }

                return file;
            }
        }

        /// <summary>
        /// Gives "Libs/caman.full.min" while DebugConfiguration is false.
        /// </summary>
        private string CamanUrl
        {
            get
            {
                var file = "Libs/caman.full";
                if (!DebugConfiguration)
                {
                    file += ".min";
                }

                return file;
            }
        }

        /// <summary>
        /// Gives "Libs/masonry/masonry.pkgd.min" while DebugConfiguration is false.
        /// </summary>
        private string MasonryUrl
        {
            get
            {
                var file = "Libs/masonry/masonry.pkgd";
                if (!DebugConfiguration)
                {
                    file += ".min";
                }

                return file;
            }
        }
    }
}
