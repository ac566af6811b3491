// Stand-in for four more base libraries (charts, object persistence, rich text, PDF) that 004 names only in typeof.
namespace DevExpress.Charts.Native { public class SeriesController { } }
namespace DevExpress.Xpo { public class XPView { } }
namespace DevExpress.XtraRichEdit.Localization { public class XtraRichEditLocalizer { } }
namespace DevExpress.Pdf.Localization { public class PdfCoreLocalizer { } }
