/*
 * Declares a Point/Pixel unit enum and two text item contracts. One exposes wrapping rectangles, a
 * wrapping margin and two scales; the other exposes settable paragraph settings.
 */
using System.Collections.Generic;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using CustomersCanvas.Core.Data;
using Newtonsoft.Json;

using System.Drawing;
using System.Linq.Expressions;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public enum Unit { Point, Pixel }

    public interface IWrappedTextItem
    {
        List<RotatedRectangleF> WrappingRectangles { get; }
        float WrappingMargin { get; }

        /// <summary>
        /// Both scales are read-only floats, and the contract sets no range for them.
        /// </summary>
        float VerticalScale { get; }
        float HorizontalScale { get; }
    }

    public interface IBoundedTextItem
    {
        ParagraphSettings ParagraphSettings { get; set; }
    }
}
