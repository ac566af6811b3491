/*
 * Carries a dashboard's UserData through JSON as a single string and hides CustomMetadata
 * elements, on top of the base XML-to-JSON conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using DevExpress.DataAccess.Native.Web;

namespace DevExpress.DashboardWeb.Native {
	public class DashboardXmlToJsonAdapter : XmlToJsonAdapter {
		public const string Items = "Items";
		public const string ComponentNameAttribute = "ComponentName";
		public DashboardXmlToJsonAdapter(string[] collectionNames, IEnumerable<ArrayElementInfo> arrayElementNames)
			: base(collectionNames, arrayElementNames) {
		}
		public override void Patch(XElement itemsElement) {
			XElement userDataElement = itemsElement.Element("UserData");
			// Only the first child element is serialized into the text, and any other children are
			// removed along with it.
			if(userDataElement != null && userDataElement.Elements().Count() > 0) {
				string userData = userDataElement.Elements().FirstOrDefault().ToString();
				userDataElement.RemoveAll();
				userDataElement.Value = userData;
			}
			base.Patch(itemsElement);
		}
		public override void UnPatch(XElement itemsElement) {
			// The base step runs first here, the reverse of Patch's order; the text is then parsed
			// back into a child element.
			base.UnPatch(itemsElement);
			XElement userDataElement = itemsElement.Element("UserData");
			if(userDataElement != null) {
				XElement xUserData = XElement.Parse(userDataElement.Value);
				userDataElement.RemoveAll();
				userDataElement.Add(xUserData);
			}
		}
		protected override bool SkipElement(XElement element) {
			return element.Name == "CustomMetadata" || base.SkipElement(element);
		}
	}
}
