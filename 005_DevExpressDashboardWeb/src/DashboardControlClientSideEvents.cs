/*
 * Exposes a dashboard control's client-side event handlers as string properties. Each property
 * reads and writes through the base class's GetEventHandler and SetEventHandler under a fixed key
 * equal to its own name. The attributes on each property shape designer and markup behavior: an
 * empty default, a shared editor, no localization and serialization support. AddEventNames extends
 * the base list of event names with every key these properties use, plus ItemBeforeWidgetDisposed,
 * which has no property here. CustomDataCallback is the exception: it is re-declared so that it
 * forwards to the base property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI;

using DevExpress.Utils;
using DevExpress.Utils.Serializing;
using DevExpress.Web;

namespace DevExpress.DashboardWeb {
    public class DashboardControlClientSideEvents : CallbackClientSideEventsBase {
        /// <summary>
        /// DefaultValue("") lets designers treat an empty string as the unset state and skip
        /// persisting it. Localizable(false) keeps the handler text out of resource files, and
        /// NotifyParentProperty(true) reports edits to the owning property. The same set recurs on
        /// most properties below.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsCustomizeMenuItems"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string CustomizeMenuItems {
            // The key string must match both the property name and its entry in AddEventNames; a
            // misspelling in either place would store the handler under a key other than the
            // listed one.
            get { return GetEventHandler("CustomizeMenuItems"); }
            set { SetEventHandler("CustomizeMenuItems", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDashboardStateChanged"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DashboardStateChanged {
            get { return GetEventHandler("DashboardStateChanged"); }
            // The value goes straight to SetEventHandler under "DashboardStateChanged"; this class
            // does no checking of its own.
            set { SetEventHandler("DashboardStateChanged", value); }
        }

        /// <summary>
        /// Browsable(false) and EditorBrowsable(Never) hide it from property grids and
        /// IntelliSense. It carries no DefaultValue, NotifyParentProperty or Editor attribute, yet
        /// it stays serializable and its key is still registered in AddEventNames.
        /// </summary>
        [
        EditorBrowsable(EditorBrowsableState.Never),
        Browsable(false),
        Obsolete("The DashboardChange client-side event is obsolete. Use the DashboardInitialized event instead."),
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDashboardChanged"),
        XtraSerializableProperty
        ]
        public string DashboardChanged {
            get { return GetEventHandler("DashboardChanged"); }
            set { SetEventHandler("DashboardChanged", value); }
        }

        /// <summary>
        /// The obsolete DashboardChanged message points to this property as its replacement. The
        /// two use separate keys, so a handler set on one is not visible through the other.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDashboardInitialized"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DashboardInitialized {
            get { return GetEventHandler("DashboardInitialized"); }
            set { SetEventHandler("DashboardInitialized", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsBeforeRender"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string BeforeRender {
            // Stored under "BeforeRender", which AddEventNames adds right after the
            // DashboardChanged entry.
            get { return GetEventHandler("BeforeRender"); }
            set { SetEventHandler("BeforeRender", value); }
        }

        /// <summary>
        /// Declared with new to hide the base property so these attributes can be attached here,
        /// while the value still lives in the base member; no key for it is added in AddEventNames.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsCustomDataCallback"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public new string CustomDataCallback {
            get { return base.CustomDataCallback; }
            set { base.CustomDataCallback = value; }
        }

        /// <summary>
        /// Unlike most neighbors, carries no localized description attribute; the same holds for
        /// SelectedTabPageChanged, ItemMasterFilterStateChanged and ItemDrillDownStateChanged.
        /// </summary>
        [
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ActionAvailabilityChanged {
            get { return GetEventHandler("ActionAvailabilityChanged"); }
            set { SetEventHandler("ActionAvailabilityChanged", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDynamicLookUpValuesLoaded"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DynamicLookUpValuesLoaded {
            // The capital U in "LookUp" is part of the key and matches the AddEventNames entry
            // character for character.
            get { return GetEventHandler("DynamicLookUpValuesLoaded"); }
            set { SetEventHandler("DynamicLookUpValuesLoaded", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsItemBeginUpdate"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemBeginUpdate {
            // ItemBeginUpdate and ItemEndUpdate are independent keys, so setting one leaves the
            // other as it was.
            get { return GetEventHandler("ItemBeginUpdate"); }
            set { SetEventHandler("ItemBeginUpdate", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsItemEndUpdate"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemEndUpdate {
            get { return GetEventHandler("ItemEndUpdate"); }
            set { SetEventHandler("ItemEndUpdate", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDashboardBeginUpdate"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DashboardBeginUpdate {
            // DashboardBeginUpdate and DashboardEndUpdate likewise keep separate keys and are
            // registered next to each other in AddEventNames.
            get { return GetEventHandler("DashboardBeginUpdate"); }
            set { SetEventHandler("DashboardBeginUpdate", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardControlClientSideEventsDashboardEndUpdate"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DashboardEndUpdate {
            get { return GetEventHandler("DashboardEndUpdate"); }
            set { SetEventHandler("DashboardEndUpdate", value); }
        }

        /// <summary>
        /// From here on, the description keys use the DashboardClientSideEvents prefix instead of
        /// DashboardControlClientSideEvents.
        /// </summary>
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemCaptionToolbarUpdated"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemCaptionToolbarUpdated {
            // AddEventNames adds this key near the end, after the item state keys; the order of
            // names there does not follow the order in which the properties are declared.
            get { return GetEventHandler("ItemCaptionToolbarUpdated"); }
            set { SetEventHandler("ItemCaptionToolbarUpdated", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsDashboardTitleToolbarUpdated"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string DashboardTitleToolbarUpdated {
            get { return GetEventHandler("DashboardTitleToolbarUpdated"); }
            set { SetEventHandler("DashboardTitleToolbarUpdated", value); }
        }

        [
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string SelectedTabPageChanged {
            // Stored under "SelectedTabPageChanged", which AddEventNames adds between
            // DashboardEndUpdate and ItemClick.
            get { return GetEventHandler("SelectedTabPageChanged"); }
            set { SetEventHandler("SelectedTabPageChanged", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemClick"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemClick {
            // Stored under "ItemClick"; like every handler here, the value is kept as a plain
            // string and not parsed by this class.
            get { return GetEventHandler("ItemClick"); }
            set { SetEventHandler("ItemClick", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemVisualInteractivity"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemVisualInteractivity {
            get { return GetEventHandler("ItemVisualInteractivity"); }
            set { SetEventHandler("ItemVisualInteractivity", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemSelectionChanged"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemSelectionChanged {
            // ItemVisualInteractivity and ItemSelectionChanged are distinct keys, listed one after
            // the other in AddEventNames.
            get { return GetEventHandler("ItemSelectionChanged"); }
            set { SetEventHandler("ItemSelectionChanged", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemElementCustomColor"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemElementCustomColor {
            // AddEventNames registers this key after ItemBeforeWidgetDisposed rather than beside
            // the other item properties declared near it.
            get { return GetEventHandler("ItemElementCustomColor"); }
            set { SetEventHandler("ItemElementCustomColor", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemWidgetCreated"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemWidgetCreated {
            // ItemWidgetCreated, ItemWidgetUpdating and ItemWidgetUpdated each have their own key.
            // AddEventNames lists them together, followed by ItemBeforeWidgetDisposed, which
            // appears only there.
            get { return GetEventHandler("ItemWidgetCreated"); }
            set { SetEventHandler("ItemWidgetCreated", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemWidgetUpdating"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemWidgetUpdating {
            get { return GetEventHandler("ItemWidgetUpdating"); }
            set { SetEventHandler("ItemWidgetUpdating", value); }
        }

        [
        DevExpressDashboardWebWebFormsLocalizedDescription("DashboardClientSideEventsItemWidgetUpdated"),
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemWidgetUpdated {
            get { return GetEventHandler("ItemWidgetUpdated"); }
            set { SetEventHandler("ItemWidgetUpdated", value); }
        }

        [
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemMasterFilterStateChanged {
            // ItemMasterFilterStateChanged and ItemDrillDownStateChanged follow the same get/set
            // pattern and are registered consecutively in AddEventNames.
            get { return GetEventHandler("ItemMasterFilterStateChanged"); }
            set { SetEventHandler("ItemMasterFilterStateChanged", value); }
        }

        [
        DefaultValue(""),
        NotifyParentProperty(true),
        Localizable(false),
        Editor(ControlConstants.CommonDesignerEditorTypeName, "System.Drawing.Design.UITypeEditor,System.Drawing"),
        XtraSerializableProperty
        ]
        public string ItemDrillDownStateChanged {
            get { return GetEventHandler("ItemDrillDownStateChanged"); }
            set { SetEventHandler("ItemDrillDownStateChanged", value); }
        }

        /// <summary>
        /// Adds no state of its own; every handler is kept through GetEventHandler and
        /// SetEventHandler.
        /// </summary>
        public DashboardControlClientSideEvents() {
        }

        /// <summary>
        /// Calls the base first so inherited names come before these, then appends 24 keys. Every
        /// key read by a property above appears here, and ItemBeforeWidgetDisposed is registered
        /// without a matching property. A new property's key needs an identically spelled entry
        /// here.
        /// </summary>
        protected override void AddEventNames(List<string> names) {
            base.AddEventNames(names);
            names.Add("CustomizeMenuItems");
            names.Add("DashboardStateChanged");
            names.Add("DashboardInitialized");
            names.Add("DashboardChanged");
            names.Add("BeforeRender");
            names.Add("ActionAvailabilityChanged");
            names.Add("DynamicLookUpValuesLoaded");
            names.Add("ItemBeginUpdate");
            names.Add("ItemEndUpdate");
            names.Add("DashboardBeginUpdate");
            names.Add("DashboardEndUpdate");
            names.Add("SelectedTabPageChanged");
            names.Add("ItemClick");
            names.Add("ItemVisualInteractivity");
            names.Add("ItemSelectionChanged");
            names.Add("ItemWidgetCreated");
            names.Add("ItemWidgetUpdating");
            names.Add("ItemWidgetUpdated");
            names.Add("ItemBeforeWidgetDisposed");
            names.Add("ItemElementCustomColor");
            names.Add("ItemMasterFilterStateChanged");
            names.Add("ItemDrillDownStateChanged");
            names.Add("ItemCaptionToolbarUpdated");
            names.Add("DashboardTitleToolbarUpdated");
        }
    }
}
