namespace SimplePolygraphy
{
    public partial class Demo
    {
        protected System.Web.UI.WebControls.ContentPlaceHolder HeadBegin;

        protected System.Web.UI.WebControls.ContentPlaceHolder StylesBegin;

        protected System.Web.UI.WebControls.ContentPlaceHolder StylesEnd;

        protected System.Web.UI.WebControls.ContentPlaceHolder ScriptsBegin;

        protected System.Web.UI.WebControls.ContentPlaceHolder ScriptsEnd;

        protected System.Web.UI.WebControls.ContentPlaceHolder Content;
    }
}
