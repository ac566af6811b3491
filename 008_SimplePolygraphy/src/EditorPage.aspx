<%@ Page Language="C#" Inherits="SimplePolygraphy.EditorPage" %>
<%@ Register TagPrefix="ui" Namespace="System.Web.UI" Assembly="System.Web" %>
<%@ Register TagPrefix="hc" Namespace="System.Web.UI.HtmlControls" Assembly="System.Web" %>
<%@ Register TagPrefix="gm" Namespace="Aurigma.GraphicsMill.AjaxControls" Assembly="Aurigma.GraphicsMill.AjaxControls" %>
<asp:Content ContentPlaceHolderID="HeadBegin" runat="server">
    <title><%: HtmlTitle %></title>
</asp:Content>
<asp:Content ContentPlaceHolderID="StylesEnd" runat="server">
    <link href="<%= ResolveUrl(GetBundleUrl("styles")) %>" rel="stylesheet" />
    <hc:HtmlLink ID="CustomStyle" runat="server" rel="stylesheet" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <form id="aspnetForm" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <div id="editorRoot" runat="server"></div>
        <gm:CanvasViewer ID="CanvasViewer" runat="server" />
    </form>
    <ui:LiteralControl runat="server" ID="WidgetTemplates" />
</asp:Content>
<asp:Content ContentPlaceHolderID="ScriptsEnd" runat="server">
    <script>var bootstrapConfig = <%= BootstrapConfigJson %>, appUrl = <%= ToJsString(AppUrl) %>;</script>
    <script src="<%= ResolveUrl(GetBundleUrl("scripts")) %>"></script>
    <ui:LiteralControl runat="server" ID="AddScript" />
</asp:Content>
