/*
 * Registers, once per process, a provider that builds ASPxTreeListResLocalizer objects as the
 * active localizer for ASPxTreeListStringId, and reads every string through that active localizer.
 * ASPxTreeListLocalizer holds the built-in English table. The resource-backed localizer is built
 * around a new ASPxTreeListLocalizer handed to its base constructor, and it names the assembly and
 * resx base from which translated strings come. Because the provider is set in a static
 * constructor, it is in place before any static member of ASPxTreeListLocalizer, such as
 * GetString, is used.
 */
using DevExpress.Utils.Localization;
using DevExpress.Utils.Localization.Internal;
using DevExpress.Web.Localization;

namespace DevExpress.Web.ASPxTreeList.Localization
{
    #region ASPxTreeListResLocalizer
    /// <summary>
    /// Each instance creates its own ASPxTreeListLocalizer and passes it to the base constructor.
    /// </summary>
    public class ASPxTreeListResLocalizer : ASPxResLocalizerBase<ASPxTreeListStringId>
    {
        public ASPxTreeListResLocalizer()
            : base(new ASPxTreeListLocalizer())
        {
        }

        /// <summary>
        /// Both names are plain literals, so renaming the resource assembly or resx means editing
        /// them by hand.
        /// </summary>
        protected override string GlobalResourceAssemblyName { get { return "DevExpress.Web.ASPxTreeList.v18.2"; } }
        protected override string ResxName { get { return "DevExpress.Web.ASPxTreeList.LocalizationRes"; } }
    }
    #endregion

    #region ASPxTreeListLocalizer
    public class ASPxTreeListLocalizer : XtraLocalizer<ASPxTreeListStringId>
    {
        /// <summary>
        /// Runs once, before the first instance is created or any static member is touched, so
        /// calls to GetString see the provider.
        /// </summary>
        static ASPxTreeListLocalizer()
        {
            // The factory is passed as a delegate, so the provider decides when localizer
            // instances get created.
            ActiveLocalizerProvider<ASPxTreeListStringId> provider = new ASPxActiveLocalizerProvider<ASPxTreeListStringId>(CreateResLocalizerInstance);
            XtraLocalizer<ASPxTreeListStringId>.SetActiveLocalizerProvider(provider);
        }

        static XtraLocalizer<ASPxTreeListStringId> CreateResLocalizerInstance()
        {
            return new ASPxTreeListResLocalizer();
        }

        /// <summary>
        /// Reads from Active rather than from an instance, so the result follows whichever
        /// localizer is currently active.
        /// </summary>
        public static string GetString(ASPxTreeListStringId id)
        {
            return XtraLocalizer<ASPxTreeListStringId>.Active.GetLocalizedString(id);
        }

        /// <summary>
        /// Shares the same factory as the provider, so both paths build the same kind of localizer,
        /// a new one on each call.
        /// </summary>
        public override XtraLocalizer<ASPxTreeListStringId> CreateResXLocalizer()
        {
            return CreateResLocalizerInstance();
        }

        /// <summary>
        /// Several ids map to the same text, such as Column Chooser for both the window caption and
        /// its toolbar item, so each id can still be translated on its own.
        /// </summary>
        protected override void PopulateStringTable()
        {
            AddString(ASPxTreeListStringId.CustomizationWindowCaption, "Column Chooser");
            AddString(ASPxTreeListStringId.PopupEditFormCaption, "Edit Form");
            AddString(ASPxTreeListStringId.CommandEdit, "Edit");
            AddString(ASPxTreeListStringId.CommandNew, "New");
            AddString(ASPxTreeListStringId.CommandDelete, "Delete");
            AddString(ASPxTreeListStringId.CommandRecover, "Recover");
            AddString(ASPxTreeListStringId.CommandUpdate, "Update");
            AddString(ASPxTreeListStringId.CommandCancel, "Cancel");
            AddString(ASPxTreeListStringId.ConfirmDelete, "Confirm Delete?");
            AddString(ASPxTreeListStringId.RecursiveDeleteError, "The node has descendant nodes.");
            AddString(ASPxTreeListStringId.Alt_Expand, "Expand");
            AddString(ASPxTreeListStringId.Alt_Collapse, "Collapse");
            AddString(ASPxTreeListStringId.Alt_SortedAscending, "Ascending");
            AddString(ASPxTreeListStringId.Alt_SortedDescending, "Descending");
            AddString(ASPxTreeListStringId.Alt_DragAndDropHideColumnIcon, "Hide");
            AddString(ASPxTreeListStringId.Toolbar_FullExpand, "Expand All");
            AddString(ASPxTreeListStringId.Toolbar_FullCollapse, "Collapse All");
            AddString(ASPxTreeListStringId.Toolbar_ClearSorting, "Clear Sorting");
            AddString(ASPxTreeListStringId.Toolbar_ShowFooter, "Footer");
            AddString(ASPxTreeListStringId.Toolbar_ShowFilterRow, "Filter Row");
            AddString(ASPxTreeListStringId.Toolbar_ShowFilterRowMenu, "Filter Row Menu");
            AddString(ASPxTreeListStringId.Toolbar_ClearFilter, "Clear Filter");
            AddString(ASPxTreeListStringId.Toolbar_ShowCustomizationWindow, "Column Chooser");
            AddString(ASPxTreeListStringId.Toolbar_NewRoot, "New Root");
            AddString(ASPxTreeListStringId.Toolbar_New, "New");
            AddString(ASPxTreeListStringId.Toolbar_Edit, "Edit");
            AddString(ASPxTreeListStringId.Toolbar_Delete, "Delete");
            AddString(ASPxTreeListStringId.Toolbar_Update, "Update");
            AddString(ASPxTreeListStringId.Toolbar_Cancel, "Cancel");
            AddString(ASPxTreeListStringId.Toolbar_ExpandNode, "Expand");
            AddString(ASPxTreeListStringId.Toolbar_CollapseNode, "Collapse");
            AddString(ASPxTreeListStringId.Toolbar_Refresh, "Refresh");
            // The {0} placeholder must be filled by a format call, so a translation has to keep
            // it.
            AddString(ASPxTreeListStringId.Toolbar_ExportTo, "Export to {0}");
            AddString(ASPxTreeListStringId.ConfirmOnLosingBatchChanges, "Are you sure you want to perform the action? All unsaved grid data will be lost.");
        }
    }
    #endregion
}
