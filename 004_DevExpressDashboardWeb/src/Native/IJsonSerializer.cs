/*
 * Turns off warning 1591 for missing XML comments on public members, then declares conversion of
 * objects to JSON text and back, including into a Hashtable.
 */
#pragma warning disable 1591

using System.Collections;
using DevExpress.XtraReports.Design;
using DevExpress.DashboardCommon.Native;
using DevExpress.XtraReports.Serialization;
using DevExpress.Data.Filtering.Exceptions;

namespace DevExpress.DashboardWeb.Native {
	public interface IJsonSerializer {
		string ObjectToJson(object value);
		object JsonToObject(string json);
		Hashtable JsonToHashtable(string json);
	}
}
