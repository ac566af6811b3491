/*
 * Checks that setting an item's IncludeCaption sets the ShowTitle of the document options it was
 * built with, until ShowTitle is given its own value.
 */
using DevExpress.DashboardWeb;
using DevExpress.Utils;
using Xunit;

namespace Dashboard.Tests {
	public class ExportOptionsTests {
		[Fact]
		public void ShowTitleFollowsIncludeCaptionUntilItIsSetToAnotherValue() {
			DocumentContentExportOptions document = new DocumentContentExportOptions();
			DashboardItemExportOptions item = new DashboardItemExportOptions(document);
			item.IncludeCaption = DefaultBoolean.False;
			item.IncludeCaption = DefaultBoolean.True;
			Assert.Equal(DefaultBoolean.True, document.ShowTitle);
			// Once ShowTitle is set directly, an IncludeCaption of Default does not change it, so
			// False stays.
			document.ShowTitle = DefaultBoolean.False;
			item.IncludeCaption = DefaultBoolean.Default;
			Assert.Equal(DefaultBoolean.False, document.ShowTitle);
		}
	}
}
