// Stand-in for the vector-object library: the WebForms control that hosts the editor canvas; it renders its container element.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web.UI;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>The canvas shown in the browser: the layers and workspace of a canvas plus the settings of its client.</summary>
    public class Canvas : CanvasSlim
    {
        private readonly Dictionary<string, object> _clientSettings = new Dictionary<string, object>();

        public Canvas()
            : base(null)
        {
        }

        /// <summary>The settings given to the client, by property name.</summary>
        public IReadOnlyDictionary<string, object> ClientSettings => _clientSettings;

        public bool PreviewColorManagementEnabled { get => Get<bool>(); set => Set(value); }

        public bool MultipleSelectionEnabled { get => Get<bool>(); set => Set(value); }

        public string BadViolationIconCssClass { get => Get<string>(); set => Set(value); }

        public string BigButtonGroupCssClass { get => Get<string>(); set => Set(value); }

        public string DeleteAndEditButtonGroupCssClass { get => Get<string>(); set => Set(value); }

        public string DeleteToolbarButtonCssClass { get => Get<string>(); set => Set(value); }

        public string DoneButtonCssClass { get => Get<string>(); set => Set(value); }

        public string EditToolbarButtonCssClass { get => Get<string>(); set => Set(value); }

        public string GoodViolationIconCssClass { get => Get<string>(); set => Set(value); }

        public string HandleButtonCssClass { get => Get<string>(); set => Set(value); }

        public string PlaceholderButtonGroupCssClass { get => Get<string>(); set => Set(value); }

        public string QualityBadToGoodChangeScaleBarCssClass { get => Get<string>(); set => Set(value); }

        public string QualityBadToWarningChangeScaleBarCssClass { get => Get<string>(); set => Set(value); }

        public string QualityChangeContainerCssClass { get => Get<string>(); set => Set(value); }

        public string QualityChangeInfoBarCssClass { get => Get<string>(); set => Set(value); }

        public string QualityChangeScaleBarCssClass { get => Get<string>(); set => Set(value); }

        public string QualityNoAnimationChangeScaleBarCssClass { get => Get<string>(); set => Set(value); }

        public string QualityWarningToGoodChangeScaleBarCssClass { get => Get<string>(); set => Set(value); }

        public string SelectBarcodeButtonCssClass { get => Get<string>(); set => Set(value); }

        public string SelectImageButtonCssClass { get => Get<string>(); set => Set(value); }

        public string SelectToolbarButtonCssClass { get => Get<string>(); set => Set(value); }

        public string ViolationContainerCssClass { get => Get<string>(); set => Set(value); }

        public string ViolationWarningButtonCssClass { get => Get<string>(); set => Set(value); }

        public string WarningViolationIconCssClass { get => Get<string>(); set => Set(value); }

        private T Get<T>([CallerMemberName] string name = null)
        {
            return _clientSettings.TryGetValue(name, out var value) ? (T)value : default(T);
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            _clientSettings[name] = value;
        }
    }
}

namespace Aurigma.GraphicsMill.AjaxControls
{
    /// <summary>
    /// Renders a div with the control's id; its data-canvas attribute holds the workspace size and the client
    /// settings as JSON for the page's scripts. The editor scripts are not part of this stand-in.
    /// </summary>
    public class CanvasViewer : Control
    {
        public CanvasViewer()
        {
            Canvas = new Canvas();
        }

        public Canvas Canvas { get; }

        /// <summary>True leaves the client scripts to the page (this control never emits scripts).</summary>
        public bool ExcludeScripts { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("data-canvas", JsonConvert.SerializeObject(new
            {
                workspaceWidth = Canvas.WorkspaceWidth,
                workspaceHeight = Canvas.WorkspaceHeight,
                settings = Canvas.ClientSettings
            }));
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.RenderEndTag();
        }
    }
}
