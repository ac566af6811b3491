// Stand-in for the imaging library: paragraph indents and spacing of a text (in points).
namespace Aurigma.GraphicsMill.AdvancedDrawing
{
    public class ParagraphSettings
    {
        public float FirstLineIndent { get; set; }
        public float LeftIndent { get; set; }
        public float RightIndent { get; set; }
        public float SpaceBefore { get; set; }
        public float SpaceAfter { get; set; }
    }
}
