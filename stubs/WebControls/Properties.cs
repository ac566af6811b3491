// Stand-in for the web control framework: property bags, collection items and columns (called members only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using DevExpress.Utils;

namespace DevExpress.Web {
	public interface IPropertiesOwner { void Changed(PropertiesBase properties); }
	public interface IWebControlObject { }
	public interface IWebColumnsOwner { void OnColumnCollectionChanged(); }

	public class StateHolder : IStateManager {
		readonly StateBag viewState = new StateBag();
		protected internal StateBag ViewState { get { return viewState; } }
		protected int GetIntProperty(string name, int defaultValue) { return (int)Internal.ViewStateUtils.GetProperty(ViewState, name, defaultValue); }
		protected void SetIntProperty(string name, int defaultValue, int value) { Internal.ViewStateUtils.SetProperty(ViewState, name, defaultValue, value); }
		protected bool GetBoolProperty(string name, bool defaultValue) { return (bool)Internal.ViewStateUtils.GetProperty(ViewState, name, defaultValue); }
		protected void SetBoolProperty(string name, bool defaultValue, bool value) { Internal.ViewStateUtils.SetProperty(ViewState, name, defaultValue, value); }
		protected string GetStringProperty(string name, string defaultValue) { return Internal.ViewStateUtils.GetStringProperty(ViewState, name, defaultValue); }
		protected void SetStringProperty(string name, string defaultValue, string value) { Internal.ViewStateUtils.SetStringProperty(ViewState, name, defaultValue, value); }
		protected object GetEnumProperty(string name, object defaultValue) { return Internal.ViewStateUtils.GetEnumProperty(ViewState, name, defaultValue); }
		protected void SetEnumProperty(string name, object defaultValue, object value) { Internal.ViewStateUtils.SetEnumProperty(ViewState, name, defaultValue, value); }
		protected DefaultBoolean GetDefaultBooleanProperty(string name, DefaultBoolean defaultValue) { return (DefaultBoolean)GetEnumProperty(name, defaultValue); }
		protected void SetDefaultBooleanProperty(string name, DefaultBoolean defaultValue, DefaultBoolean value) { SetEnumProperty(name, defaultValue, value); }
		bool IStateManager.IsTrackingViewState { get { return ((IStateManager)viewState).IsTrackingViewState; } }
		void IStateManager.LoadViewState(object state) { ((IStateManager)viewState).LoadViewState(state); }
		object IStateManager.SaveViewState() { return ((IStateManager)viewState).SaveViewState(); }
		void IStateManager.TrackViewState() { ((IStateManager)viewState).TrackViewState(); }
	}

	public class PropertiesBase : StateHolder {
		public PropertiesBase() { }
		public PropertiesBase(IPropertiesOwner owner) { Owner = owner; }
		public IPropertiesOwner Owner { get; private set; }
		protected void Changed() { if(Owner != null) Owner.Changed(this); }
		public virtual void Assign(PropertiesBase source) {
			foreach(string key in source.ViewState.Keys) ViewState[key] = source.ViewState[key];
		}
	}

	public class CollectionItem : StateHolder, IPropertiesOwner {
		protected internal WebColumnCollectionBase Collection { get; internal set; }
		public int Index { get { return Collection != null ? ((IList)Collection).IndexOf(this) : -1; } }
		public virtual void Assign(CollectionItem source) {
			foreach(string key in source.ViewState.Keys) ViewState[key] = source.ViewState[key];
		}
		protected virtual IStateManager[] GetStateManagedObjects() { return new IStateManager[0]; }
		void IPropertiesOwner.Changed(PropertiesBase properties) { }
	}

	public abstract class WebColumnBase : CollectionItem {
		public IWebControlObject OwnerControl { get { return Collection != null ? Collection.Owner : null; } }
		public string Name { get { return GetStringProperty("Name", string.Empty); } set { SetStringProperty("Name", string.Empty, value); } }
		public string Caption { get { return GetStringProperty("Caption", string.Empty); } set { SetStringProperty("Caption", string.Empty, value); OnColumnChanged(); } }
		public bool Visible { get { return GetBoolProperty("Visible", true); } set { SetBoolProperty("Visible", true, value); OnColumnChanged(); } }
		public int VisibleIndex { get { return GetIntProperty("VisibleIndex", -1); } set { SetIntProperty("VisibleIndex", -1, value); OnColumnChanged(); } }
		public bool ShowInCustomizationForm { get { return GetBoolProperty("ShowInCustomizationForm", true); } set { SetBoolProperty("ShowInCustomizationForm", true, value); } }
		protected void OnColumnChanged() { if(Collection != null) Collection.Changed(); }
		protected void TemplatesChanged() { OnColumnChanged(); }
		protected abstract string GetDesignTimeCaption();
		protected abstract int GetDesignTimeVisibleIndex();
		protected abstract void SetDesignTimeVisibleIndex(int index);
		protected abstract bool GetDesignTimeVisible();
		protected abstract void SetDesignTimeVisible(bool visible);
		protected abstract string[] GetDesignTimeHiddenPropertyNames();
		protected virtual PropertiesBase GetDesignTimeItemEditProperties() { return null; }
	}

	public abstract class WebColumnCollectionBase : CollectionBase {
		protected WebColumnCollectionBase(IWebControlObject owner) { Owner = owner; }
		public IWebControlObject Owner { get; private set; }
		protected override void OnValidate(object value) {
			base.OnValidate(value);
			if(!GetKnownType().IsInstanceOfType(value)) throw new ArgumentException("value");
		}
		protected override void OnInsertComplete(int index, object value) {
			((CollectionItem)value).Collection = this;
		}
		protected override void OnRemoveComplete(int index, object value) {
			((CollectionItem)value).Collection = null;
			Changed();
		}
		protected internal void Changed() { OnChanged(); }
		protected virtual void OnChanged() { }
		protected abstract Type GetKnownType();
	}
}
namespace DevExpress.Web.Internal {
	public static class ViewStateUtils {
		public static object GetProperty(StateBag viewState, string name, object defaultValue) {
			return viewState[name] ?? defaultValue;
		}
		public static void SetProperty(StateBag viewState, string name, object defaultValue, object value) {
			if(Equals(value, defaultValue)) viewState.Remove(name);
			else viewState[name] = value;
		}
		public static string GetStringProperty(StateBag viewState, string name, string defaultValue) { return (string)GetProperty(viewState, name, defaultValue); }
		public static void SetStringProperty(StateBag viewState, string name, string defaultValue, string value) { SetProperty(viewState, name, defaultValue, value); }
		public static object GetEnumProperty(StateBag viewState, string name, object defaultValue) { return GetProperty(viewState, name, defaultValue); }
		public static void SetEnumProperty(StateBag viewState, string name, object defaultValue, object value) {
			SetProperty(viewState, name, defaultValue, Enum.ToObject(defaultValue.GetType(), value));
		}
		public static IStateManager[] GetMergedStateManagedObjects(IStateManager[] objects, params IStateManager[] more) {
			return objects.Concat(more).ToArray();
		}
	}
	public static class CommonUtils {
		public static void CheckNegativeValue(int value, string name) {
			if(value < 0) throw new ArgumentOutOfRangeException(name);
		}
		public static string SplitPascalCaseString(string value) {
			return System.Text.RegularExpressions.Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])", " ");
		}
	}
	public static class DataUtils {
		public static string[] MergeStringArrays(string[] first, string[] second) { return first.Concat(second).ToArray(); }
		public static bool IsFloatType(Type type) { return type == typeof(float) || type == typeof(double) || type == typeof(decimal); }
		public static string FixFloatingPoint(string value, IFormatProvider culture) {
			return value.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
		}
	}
}
