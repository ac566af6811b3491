/*
 * Lists three PDF page box kinds: Crop, Trim and Bleed.
 */
using System.Linq.Expressions;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace CustomersCanvas.Core.Model {
    public enum PdfBox {
        Crop,
        Trim,
        Bleed
    }
}
