// Stand-in for the vector-object library: comparisons of text settings.
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class TextUtils
    {
        public static bool EqualsOfParagraphSettings(ParagraphSettings first, ParagraphSettings second, float tolerance = 0.0001f)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null)
                return false;

            return Utils.EqualsOfFloatNumbers(first.FirstLineIndent, second.FirstLineIndent, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.LeftIndent, second.LeftIndent, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.RightIndent, second.RightIndent, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.SpaceBefore, second.SpaceBefore, tolerance) &&
                   Utils.EqualsOfFloatNumbers(first.SpaceAfter, second.SpaceAfter, tolerance);
        }
    }
}
