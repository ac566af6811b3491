/*
 * Defines a tree-list column bound to a data field. Scalar settings such as field name, sort,
 * filter flags, unbound type and expression, and read-only are kept in the base class's named
 * property storage. Nested settings and style objects are created once in the constructor. Most
 * setters skip equal values and then call OnColumnChanged; sort index and sort order instead hand
 * off to the owning tree list when one is attached, and are written directly otherwise.
 * Filter-related interface members forward to a TreeListColumnAdapter built in the constructor,
 * and edit properties are created lazily by a virtual factory. Assign copies every setting from
 * another data column, and GetStateManagedObjects lists the nested objects for state tracking.
 */
namespace DevExpress.Web.ASPxTreeList {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Web.UI;
    using DevExpress.Utils;    
    using DevExpress.Utils.Localization;
    using DevExpress.Web;
    using DevExpress.Data;
    using DevExpress.Web.Internal;
    using DevExpress.Web.FilterControl;
    using DevExpress.Data.Filtering.Helpers;

    /// <summary>
    /// Most interface members are implemented explicitly near the end of the class. They either map
    /// to the public properties here or are forwarded to ColumnAdapter, which lets the column be
    /// used wherever grid, filter-control or filterable-property contracts are expected.
    /// </summary>
    public class TreeListDataColumn :
      TreeListColumn, IDataSourceViewSchemaAccessor, IWebGridDataColumnBase, IWebGridColumn, IFilterColumn, IFilterablePropertyInfo {
        /// <summary>
        /// The three template fields stay null until assigned. Their setters compare by reference
        /// and call TemplatesChanged only when a different template object is supplied.
        /// </summary>
        private ITemplate dataCellTemplate;
        private ITemplate editCellTemplate;
        private ITemplate filterCellTemplate;
        /// <summary>
        /// Null until PropertiesEdit is first read. ResetEditProperties sets it back to null so
        /// that the next read builds a fresh instance through CreateEditProperties.
        /// </summary>
        private EditPropertiesBase propertiesEdit;
        private TreeListColumnEditFormSettings editFormSettings;
        private TreeListColumnSettingsHeaderFilter settingsHeaderFilter;
        private TreeListCellStyle editCellStyle;
        private TreeListCellStyle editFormCaptionStyle;
        private TreeListFilterCellStyle filterCellStyle;
        private TreeListFilterCellStyle batchEditModifiedCellStyle;

        /// <summary>
        /// The order of steps matters. ColumnAdapter must be assigned before the header-filter
        /// settings are built, because they receive the adapter as an argument. Swapping these
        /// lines would pass the auto-property's default null.
        /// </summary>
        public TreeListDataColumn() {
            this.editFormSettings = new TreeListColumnEditFormSettings(this);
            this.ColumnAdapter = new TreeListColumnAdapter(this);
            this.settingsHeaderFilter = new TreeListColumnSettingsHeaderFilter(ColumnAdapter);
            this.editCellStyle = new TreeListCellStyle();
            this.editFormCaptionStyle = new TreeListCellStyle();
            this.filterCellStyle = new TreeListFilterCellStyle();
            this.batchEditModifiedCellStyle = new TreeListFilterCellStyle();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so all nested objects exist before FieldName is
        /// set and OnColumnChanged runs.
        /// </summary>
        public TreeListDataColumn(string fieldName)
            : this() {
            FieldName = fieldName;
        }
        /// <summary>
        /// Chains through the field-name constructor, so the field name is set first and the
        /// caption afterwards.
        /// </summary>
        public TreeListDataColumn(string fieldName, string caption)
            : this(fieldName) {
            Caption = caption;
        }

        /// <summary>
        /// Compares types for exact equality. A nullable DateTime or nullable bool does not match,
        /// so such types fall through to the text column, as any other type does.
        /// </summary>
        internal static TreeListDataColumn CreateInstance(Type dataType) {
            if(dataType == typeof(DateTime)) return new TreeListDateTimeColumn();
            if(dataType == typeof(bool)) return new TreeListCheckColumn();
            return new TreeListTextColumn();
        }

        #region Properties

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnReadOnly"),
        Category("Behavior"),
        NotifyParentProperty(true), DefaultValue(false),
        AutoFormatDisable
        ]
        public bool ReadOnly {
            // Unlike most setters in this class, this one does not skip equal values and raises no
            // OnColumnChanged notification.
            get { return GetBoolProperty("ReadOnly", false); }
            set { SetBoolProperty("ReadOnly", false, value); }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnExportWidth"),
        Category("Appearance"),
        DefaultValue(0),
        AutoFormatDisable,
        NotifyParentProperty(true)
        ]
        public int ExportWidth {
            get { return GetIntProperty("ExportWidth", 0); }
            set {
                // The value passes through CommonUtils.CheckNegativeValue before it is stored.
                // Zero is the stored default, and this setter raises no change notification.
                CommonUtils.CheckNegativeValue(value, "ExportWidth");
                SetIntProperty("ExportWidth", 0, value);
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnEditFormSettings"),
        Category("Behavior"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListColumnEditFormSettings EditFormSettings {
            get { return editFormSettings; }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnSettingsHeaderFilter"),
        Category("Behavior"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListColumnSettingsHeaderFilter SettingsHeaderFilter {
            get { return settingsHeaderFilter; }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnFieldName"),
        Category("Data"),
        DefaultValue(""),
        NotifyParentProperty(true),
        TypeConverter(typeof(System.Web.UI.Design.DataSourceViewSchemaConverter)),
        Localizable(false),
        AutoFormatDisable
        ]
        public virtual string FieldName {
            get { return GetStringProperty("FieldName", string.Empty); }
            set {
                // The value is stored and OnColumnChanged is called on every assignment. There is
                // no equality check here, so assigning the same name still notifies.
                SetStringProperty("FieldName", string.Empty, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnSortIndex"),
        Category("Data"),
        DefaultValue((int)-1), NotifyParentProperty(true),
        AutoFormatDisable
        ]
        public virtual int SortIndex {
            get { return GetIntProperty("SortIndex", -1); }
            set {
                // Assigning the current value returns early. When attached,
                // TreeList.UpdateDataColumnSortIndex handles the change, so the tree list can
                // adjust its sort state. When detached, only this column's stored value changes. A
                // value of -1 means unsorted, as IsSorted shows.
                if(value == SortIndex)
                    return;
                if(TreeList != null)
                    TreeList.UpdateDataColumnSortIndex(this, value);
                else
                    SetSortIndex(value);
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnSortOrder"),
        Category("Data"),
        DefaultValue(ColumnSortOrder.None), NotifyParentProperty(true),
        AutoFormatDisable
        ]
        public virtual ColumnSortOrder SortOrder {
            get { return (ColumnSortOrder)GetEnumProperty("SortOrder", ColumnSortOrder.None); }
            set {
                // Mirrors SortIndex. An attached column goes through
                // TreeList.UpdateDataColumnSortOrder, and a detached column writes its own stored
                // value via SetSortOrder.
                if(value == SortOrder)
                    return;
                if(TreeList != null)
                    TreeList.UpdateDataColumnSortOrder(this, value);
                else
                    SetSortOrder(value);
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowSort"),
        Category("Data"),
        DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true),
        AutoFormatDisable
        ]
        public virtual DefaultBoolean AllowSort {
            get { return (DefaultBoolean)GetEnumProperty("AllowSort", DefaultBoolean.Default); }
            set {
                // Only a real change is stored and followed by OnColumnChanged. The same
                // equality-then-notify pattern appears in most setters below.
                if(value == AllowSort) return;
                SetEnumProperty("AllowSort", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnFilterMode"),
        NotifyParentProperty(true), DefaultValue(ColumnFilterMode.Value)]
        public ColumnFilterMode FilterMode {
            get { return (ColumnFilterMode)GetEnumProperty("FilterMode", ColumnFilterMode.Value); }
            set {
                if(FilterMode == value) return;
                SetEnumProperty("FilterMode", ColumnFilterMode.Value, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnSortMode"),
        DefaultValue(TreeListColumnSortMode.Default), NotifyParentProperty(true)
        ]
        public TreeListColumnSortMode SortMode {
            get { return (TreeListColumnSortMode)GetEnumProperty("SortMode", TreeListColumnSortMode.Default); }
            set {
                // A change here notifies the tree list through OnSortChanged rather than
                // OnColumnChanged. A detached column only stores the new mode.
                if(SortMode == value) return;
                SetEnumProperty("SortMode", TreeListColumnSortMode.Default, value);
                if(TreeList != null)
                    TreeList.OnSortChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowEllipsisInText"),
        Category("Behavior"), DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true),
        AutoFormatDisable]
        public virtual DefaultBoolean AllowEllipsisInText {
            get { return (DefaultBoolean)GetEnumProperty("AllowEllipsisInText", DefaultBoolean.Default); }
            set {
                if(value == AllowEllipsisInText)
                    return;
                SetEnumProperty("AllowEllipsisInText", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnUnboundType"),
        Category("Data"),
        DefaultValue(UnboundColumnType.Bound),
        NotifyParentProperty(true)
        ]
        public UnboundColumnType UnboundType {
            get { return (UnboundColumnType)GetEnumProperty("UnboundType", UnboundColumnType.Bound); }
            set {
                if(UnboundType == value)
                    return;
                // The enum is cast to int before storing, unlike the other enum setters, which
                // pass the enum value itself.
                SetEnumProperty("UnboundType", UnboundColumnType.Bound, (int)value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnUnboundExpression"),
        Category("Data"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor("DevExpress.Web.Design.GridViewUnboundExpressionEditor, DevExpress.Web.v18.2.Design, Version=18.2.4.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a", typeof(UITypeEditor))]
        public virtual string UnboundExpression {
            get { return GetStringProperty("UnboundExpression", string.Empty); }
            set {
                // Null is normalized to an empty string before the comparison, so null and ""
                // count as equal. For example, assigning null while the current value is ""
                // returns early without notifying.
                if(value == null) value = string.Empty;
                if(UnboundExpression == value)
                    return;
                SetStringProperty("UnboundExpression", string.Empty, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnShowEditorInBatchEditMode"),
        DefaultValue(true),
        NotifyParentProperty(true)
        ]
        public bool ShowEditorInBatchEditMode {
            get { return GetBoolProperty("ShowEditorInBatchEditMode", true); }
            set {
                // Stores the new flag with true as its default and notifies only on an actual
                // change.
                if(value == this.ShowEditorInBatchEditMode)
                    return;
                SetBoolProperty("ShowEditorInBatchEditMode", true, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnShowFilterRowMenu"),
        DefaultValue(DefaultBoolean.Default),
        NotifyParentProperty(true)
        ]
        public DefaultBoolean ShowFilterRowMenu {
            get { return GetDefaultBooleanProperty("ShowFilterRowMenu", DefaultBoolean.Default); }
            set {
                if(this.ShowFilterRowMenu == value)
                    return;
                SetDefaultBooleanProperty("ShowFilterRowMenu", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnEditCellStyle"),
        Category("Styles"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListCellStyle EditCellStyle {
            get { return editCellStyle; }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnEditFormCaptionStyle"),
        Category("Styles"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListCellStyle EditFormCaptionStyle {
            get { return editFormCaptionStyle; }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnFilterCellStyle"),
        Category("Styles"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListFilterCellStyle FilterCellStyle {
            get { return filterCellStyle; }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnBatchEditModifiedCellStyle"),
        Category("Styles"),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable]
        public TreeListFilterCellStyle BatchEditModifiedCellStyle {
            get { return batchEditModifiedCellStyle; }
        }

        [
        Browsable(false),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable,
        TemplateContainer(typeof(TreeListDataCellTemplateContainer))
        ]
        public ITemplate DataCellTemplate {
            get { return dataCellTemplate; }
            set {
                // Reference comparison: assigning the same template instance again does nothing.
                // Any new instance, including null, triggers TemplatesChanged.
                if(dataCellTemplate == value) return;
                dataCellTemplate = value; TemplatesChanged();
            }
        }
        [
        Browsable(false),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable,
        TemplateContainer(typeof(TreeListEditCellTemplateContainer), BindingDirection.TwoWay)
        ]
        public ITemplate EditCellTemplate {
            get { return editCellTemplate; }
            set {
                if(editCellTemplate == value) return;
                editCellTemplate = value; TemplatesChanged();
            }
        }

        [
        Browsable(false),
        NotifyParentProperty(true),
        PersistenceMode(PersistenceMode.InnerProperty),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        AutoFormatDisable,
        TemplateContainer(typeof(TreeListEditCellTemplateContainer), BindingDirection.TwoWay)
        ]
        public ITemplate FilterCellTemplate {
            get { return filterCellTemplate; }
            set {
                if(filterCellTemplate == value) return;
                filterCellTemplate = value; TemplatesChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnDisplayFormat"),
        NotifyParentProperty(true),
        DefaultValue(""),
        AutoFormatDisable,
        Localizable(false)
        ]
        public virtual string DisplayFormat {
            // Not stored on the column itself. It reads and writes
            // PropertiesEdit.DisplayFormatString, so even reading it creates the edit properties.
            // A later ResetEditProperties discards the format along with them.
            get { return PropertiesEdit.DisplayFormatString; }
            set {
                if(value != DisplayFormat) {
                    PropertiesEdit.DisplayFormatString = value;
                    OnColumnChanged();
                }
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EditPropertiesBase PropertiesEdit {
            // Lazy creation through the virtual factory lets subclasses pick their editor type.
            // Every caller, including Assign and GetStateManagedObjects, goes through this getter
            // and never touches the field directly.
            get {
                if(propertiesEdit == null)
                    propertiesEdit = CreateEditProperties();
                return propertiesEdit;
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowAutoFilter"),
        DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true)]
        public DefaultBoolean AllowAutoFilter {
            get { return GetDefaultBooleanProperty("AllowAutoFilter", DefaultBoolean.Default); }
            set {
                if(value == AllowAutoFilter) return;
                SetDefaultBooleanProperty("AllowAutoFilter", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowHeaderFilter"),
        DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true)]
        public DefaultBoolean AllowHeaderFilter {
            get { return GetDefaultBooleanProperty("AllowHeaderFilter", DefaultBoolean.Default); }
            set {
                if(value == AllowHeaderFilter) return;
                SetDefaultBooleanProperty("AllowHeaderFilter", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAutoFilterCondition"),
        DefaultValue(AutoFilterCondition.Default), NotifyParentProperty(true)
        ]
        public AutoFilterCondition AutoFilterCondition {
            get { return (AutoFilterCondition)GetEnumProperty("AutoFilterCondition", AutoFilterCondition.Default); }
            set {
                if(value == this.AutoFilterCondition) return;
                SetEnumProperty("AutoFilterCondition", AutoFilterCondition.Default, value);
                OnColumnChanged();
            }
        }

        /// <summary>
        /// An explicit column value wins. The tree list's setting is used only when the column
        /// value is Default and a tree list is attached. For example, Default on an attached column
        /// yields TreeList.Settings.AutoFilterCondition, while a detached column returns Default
        /// itself.
        /// </summary>
        protected internal AutoFilterCondition GetAutoFilterCondition() {
            if(TreeList == null || this.AutoFilterCondition != AutoFilterCondition.Default)
                return this.AutoFilterCondition;
            return TreeList.Settings.AutoFilterCondition;
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowAutoFilterTextInputTimer"),
        DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true)]
        public DefaultBoolean AllowAutoFilterTextInputTimer {
            get { return GetDefaultBooleanProperty("AllowAutoFilterTextInputTimer", DefaultBoolean.Default); }
            set {
                if(value == AllowAutoFilterTextInputTimer) return;
                SetDefaultBooleanProperty("AllowAutoFilterTextInputTimer", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [
        DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnAllowFilterBySearchPanel"),
        DefaultValue(DefaultBoolean.Default), NotifyParentProperty(true)
        ]
        public DefaultBoolean AllowFilterBySearchPanel {
            get { return (DefaultBoolean)GetEnumProperty("AllowFilterBySearchPanel", DefaultBoolean.Default); }
            set {
                if(AllowFilterBySearchPanel == value)
                    return;
                SetEnumProperty("AllowFilterBySearchPanel", DefaultBoolean.Default, value);
                OnColumnChanged();
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Localizable(false)]
        public string FilterExpression {
            // Read-only and taken from the adapter. IsFiltered treats any non-empty expression as
            // an active filter.
            get { return ColumnAdapter.FilterExpression; }
        }

        [DevExpressWebASPxTreeListLocalizedDescription("TreeListDataColumnShowInFilterControl")]
        public DefaultBoolean ShowInFilterControl {
            get { return GetDefaultBooleanProperty("ShowInFilterControl", DefaultBoolean.Default); }
            set {
                if(value == ShowInFilterControl) return;
                SetDefaultBooleanProperty("ShowInFilterControl", DefaultBoolean.Default, value);
                // Raises the owner-level OnColumnCollectionChanged instead of OnColumnChanged,
                // because the change affects which columns the filter control lists.
                OnColumnCollectionChanged();
            }
        }

        protected internal bool ShowInFilterControlInternal {
            get {
                // With Default, the column appears only if it is visible and has a field name. For
                // example, a visible column with FieldName "Price" is shown, and the same column
                // hidden is not. An explicit True shows it even when hidden, and False always
                // hides it.
                if(ShowInFilterControl == DefaultBoolean.Default) return Visible && !string.IsNullOrEmpty(FieldName);
                return ShowInFilterControl == DefaultBoolean.True;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Writes sort index and sort order directly, bypassing the tree list's Update methods, and
        /// then notifies once through OnColumnChanged.
        /// </summary>
        public void Unsort() {
            SetSortIndex(-1);
            SetSortOrder(ColumnSortOrder.None);
            OnColumnChanged();
        }
        public void AutoFilterBy(string value) {
            // Does nothing on a detached column. Otherwise the tree list applies the filter value
            // for this column.
            if(TreeList != null)
                TreeList.AutoFilterByColumn(this, value);
        }

        internal bool IsSorted() {
            // Both conditions are required. For example, SortIndex 0 with SortOrder None counts as
            // unsorted, and so does Ascending with SortIndex -1.
            return SortIndex > -1 && SortOrder != ColumnSortOrder.None;
        }
        protected internal bool HasFilterButton() {
            // Whether the column has a header filter button is decided entirely by the adapter.
            return ColumnAdapter.HasHeaderFilter;
        }
        protected internal bool IsFiltered {
            get { return !string.IsNullOrEmpty(FilterExpression); }
        }
        /// <summary>
        /// Assigned once in the constructor and never replaced, so the header-filter settings and
        /// the adapter stay linked for the column's lifetime.
        /// </summary>
        protected internal IDataColumnAdapter ColumnAdapter { get; private set; }
        /// <summary>
        /// These two raw setters store values without notification or tree list coordination. They
        /// are used by detached property setters, Unsort and Assign.
        /// </summary>
        protected internal void SetSortIndex(int value) {
            SetIntProperty("SortIndex", -1, value);
        }
        protected internal void SetSortOrder(ColumnSortOrder value) {
            SetEnumProperty("SortOrder", ColumnSortOrder.None, value);
        }
        /// <summary>
        /// A virtual hook for rendering code. By default it returns DisplayFormat, which lives on
        /// PropertiesEdit.
        /// </summary>
        protected internal virtual string GetDisplayFormatString() {
            return this.DisplayFormat;
        }
        /// <summary>
        /// The default editor is a text box. Subclasses override this to supply their own
        /// properties object, and the column is passed in as owner.
        /// </summary>
        protected virtual EditPropertiesBase CreateEditProperties() {
            return new TextBoxProperties(this);
        }
        /// <summary>
        /// Discards the current edit properties, and the display format stored on them. The next
        /// PropertiesEdit read rebuilds them from CreateEditProperties.
        /// </summary>
        protected void ResetEditProperties() {
            this.propertiesEdit = null;
        }
        protected override IStateManager[] GetStateManagedObjects() {
            // The merged list includes PropertiesEdit. Listing it here creates the edit properties
            // if they don't exist yet, so their state is always tracked along with the styles and
            // settings.
            return ViewStateUtils.GetMergedStateManagedObjects(base.GetStateManagedObjects(),
                PropertiesEdit, 
                EditCellStyle, EditFormCaptionStyle, FilterCellStyle, EditFormSettings,
                SettingsHeaderFilter, BatchEditModifiedCellStyle
            );
        }

        public override void Assign(CollectionItem source) {
            // The base settings are copied first. When the source is not a data column, only those
            // base settings are copied.
            base.Assign(source);
            TreeListDataColumn col = source as TreeListDataColumn;
            if(col == null) return;
            FieldName = col.FieldName;
            // Sort state is copied through the raw setters, so the tree list's sort coordination
            // is not invoked during assignment.
            SetSortIndex(col.SortIndex);
            SetSortOrder(col.SortOrder);
            AllowEllipsisInText = col.AllowEllipsisInText;
            AllowSort = col.AllowSort;
            // Unlike the sort index and order above, this goes through the public setter, which
            // calls TreeList.OnSortChanged when the mode differs and a tree list is attached.
            SortMode = col.SortMode;
            FilterMode = col.FilterMode;
            ShowFilterRowMenu = col.ShowFilterRowMenu;
            ShowInFilterControl = col.ShowInFilterControl;
            ShowEditorInBatchEditMode = col.ShowEditorInBatchEditMode;
            AllowAutoFilter = col.AllowAutoFilter;
            AutoFilterCondition = col.AutoFilterCondition;
            AllowAutoFilterTextInputTimer = col.AllowAutoFilterTextInputTimer;
            AllowFilterBySearchPanel = col.AllowFilterBySearchPanel;
            AllowHeaderFilter = col.AllowHeaderFilter;
            DataCellTemplate = col.DataCellTemplate;
            ReadOnly = col.ReadOnly;
            ExportWidth = col.ExportWidth;
            UnboundType = col.UnboundType;
            UnboundExpression = col.UnboundExpression;
            // Nested objects are assigned in place instead of replaced, so the instances this
            // column owns and tracks for state stay the same. Reading col.PropertiesEdit may
            // create the source's edit properties.
            this.PropertiesEdit.Assign(col.PropertiesEdit);
            this.EditCellStyle.Assign(col.EditCellStyle);
            this.FilterCellStyle.Assign(col.FilterCellStyle);
            this.EditFormCaptionStyle.Assign(col.EditFormCaptionStyle);
            this.EditFormSettings.Assign(col.EditFormSettings);
            this.SettingsHeaderFilter.Assign(col.SettingsHeaderFilter);
            // Templates are copied by reference, so both columns share the same template objects.
            this.EditCellTemplate = col.EditCellTemplate;
            this.FilterCellTemplate = col.FilterCellTemplate;
            this.BatchEditModifiedCellStyle.Assign(col.BatchEditModifiedCellStyle);
        }

        protected internal override string GetCaption() {
            // Fallback order: explicit caption, then the field name split by
            // CommonUtils.SplitPascalCaseString, then Name, then the base caption. A column with
            // only a FieldName therefore gets a caption built from that field name.
            if(!string.IsNullOrEmpty(Caption)) return Caption;
            if(!string.IsNullOrEmpty(FieldName)) return CommonUtils.SplitPascalCaseString(FieldName);
            if(!string.IsNullOrEmpty(Name)) return Name;
            return base.GetCaption();
        }
        object IDataSourceViewSchemaAccessor.DataSourceViewSchema {
            get {
                // The schema comes from the tree list when it implements the accessor, and is null
                // otherwise. Assignments to this property are ignored.
                IDataSourceViewSchemaAccessor accessor = TreeList as IDataSourceViewSchemaAccessor;
                return (accessor != null) ? accessor.DataSourceViewSchema : null;
            }
            set { }
        }
        protected internal Type GetColumnType() {
            // A detached column reports object. In DisplayText filter mode, filtering works on
            // text, so the type is string regardless of the field.
            if(TreeList == null)
                return typeof(object);
            if(FilterMode == ColumnFilterMode.DisplayText)
                return typeof(string);
            Type result = TreeList.TreeDataHelper.GetFieldType(FieldName);
            // A date editor on a field whose type resolves to object is treated as DateTime, so
            // date filtering still applies. Any other resolved type is returned unchanged.
            if(PropertiesEdit is DateEditProperties && result == typeof(object)) return typeof(DateTime);
            return result;
        }
        #endregion
        string IWebGridDataColumnBase.FieldName {
            get { return FieldName; }
            set { FieldName = value; }
        }
        UnboundColumnType IWebGridDataColumnBase.UnboundType {
            get { return UnboundType; }
            set { UnboundType = value; }
        }
        string IWebGridDataColumnBase.UnboundExpression {
            get { return UnboundExpression; }
            set { UnboundExpression = value; }
        }
        int IWebGridDataColumnBase.SortIndex {
            get { return SortIndex; }
            set { SortIndex = value; }
        }
        DevExpress.Data.ColumnSortOrder IWebGridDataColumnBase.SortOrder { 
            get { return SortOrder; } 
            set { SortOrder = value; }
        }
        bool IWebGridDataColumnBase.ReadOnly {
            get { return ReadOnly; }
            set { ReadOnly = value; }
        }
        EditPropertiesBase IWebGridDataColumnBase.PropertiesEdit {
            get { return PropertiesEdit; }
            // The edit properties are owned and created by the column itself, so replacing them
            // through this interface throws NotSupportedException.
            set { throw new System.NotSupportedException(); }
        }
        IDataColumnAdapter IWebGridDataColumnBase.BaseAdapter {
            get { return ColumnAdapter; }
        }
        string IWebGridColumn.Name {
            get { return base.Name; }
            set { base.Name = value; }
        }
        string IWebGridColumn.Caption {
            get { return base.Caption; }
            set { base.Caption = value; }
        }
        int IWebGridColumn.VisibleIndex {
            get { return VisibleIndex; }
            set { VisibleIndex = value; }
        }
        bool IWebGridColumn.Visible {
            get { return base.Visible; }
            set { base.Visible = value; }
        }

        GridExportAppearanceBase IWebGridColumn.ExportCellStyle {
            // Always throws NotSupportedException, so callers must not read this property from a
            // tree-list data column.
            get { throw new NotSupportedException(); }
        }

        DevExpress.Data.Filtering.Helpers.FilterColumnClauseClass IFilterColumn.ClauseClass {
            // The filter members are forwarded by casting the adapter to IFilterColumn. The cast
            // throws InvalidCastException if the adapter does not implement that interface.
            get { return ((IFilterColumn)ColumnAdapter).ClauseClass; }
        }
        int IFilterColumn.Index {
            get { return ((IFilterColumn)ColumnAdapter).Index; }
        }
        DevExpress.Web.EditPropertiesBase IFilterColumn.PropertiesEdit {
            get { return ((IFilterColumn)ColumnAdapter).PropertiesEdit; }
        }

        string IFilterablePropertyInfo.DisplayName {
            // These are forwarded to the adapter in the same way, so the filter control sees the
            // display name, property name and type that the adapter computes.
            get { return ((IFilterablePropertyInfo)ColumnAdapter).DisplayName; }
        }
        string IFilterablePropertyInfo.PropertyName {
            get { return ((IFilterablePropertyInfo)ColumnAdapter).PropertyName; }
        }
        Type IFilterablePropertyInfo.PropertyType {
            get { return ((IFilterablePropertyInfo)ColumnAdapter).PropertyType; }
        }

        protected override PropertiesBase GetDesignTimeItemEditProperties() {
            // The design-time item editor works on the same lazily created edit properties object
            // used at run time.
            return PropertiesEdit;
        }
        protected void OnColumnCollectionChanged() {
            // Notifies through the owner interface. A detached column has no tree list, so nothing
            // is notified.
            IWebColumnsOwner owner = TreeList;
            if(owner != null) owner.OnColumnCollectionChanged();
        }
    }
}
