namespace SimplePolygraphy
{
    public partial class EditorPage
    {
        protected System.Web.UI.HtmlControls.HtmlLink CustomStyle;

        protected System.Web.UI.HtmlControls.HtmlForm aspnetForm;

        protected System.Web.UI.ScriptManager ScriptManager1;

        protected System.Web.UI.LiteralControl AddScript;

        protected System.Web.UI.HtmlControls.HtmlGenericControl editorRoot;

        protected Aurigma.GraphicsMill.AjaxControls.CanvasViewer CanvasViewer;

        protected System.Web.UI.LiteralControl WidgetTemplates;
    }
}
