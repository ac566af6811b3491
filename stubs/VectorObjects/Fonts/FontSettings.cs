// Stand-in for the vector-object library: the font of a text object.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class FontSettings
    {
        public FontSettings()
        {
        }

        public FontSettings(string postScriptName, float size)
        {
            PostScriptName = postScriptName;
            Size = size;
        }

        public string PostScriptName { get; set; }

        /// <summary>Family and style name a font by its family when no PostScript name is known.</summary>
        public string Family { get; set; }

        public string Style { get; set; }

        /// <summary>Size in points.</summary>
        public float Size { get; set; } = 10;

        public bool FauxBold { get; set; }

        public bool FauxItalic { get; set; }

        public bool AllCaps { get; set; }

        public void CopyFrom(FontSettings source)
        {
            source.CopyTo(this);
        }

        public void CopyTo(FontSettings target)
        {
            target.PostScriptName = PostScriptName;
            target.Family = Family;
            target.Style = Style;
            target.Size = Size;
            target.FauxBold = FauxBold;
            target.FauxItalic = FauxItalic;
            target.AllCaps = AllCaps;
        }

        public override bool Equals(object obj)
        {
            var other = obj as FontSettings;
            return other != null && PostScriptName == other.PostScriptName && Family == other.Family && Style == other.Style &&
                   Size.Equals(other.Size) && FauxBold == other.FauxBold && FauxItalic == other.FauxItalic && AllCaps == other.AllCaps;
        }

        public override int GetHashCode()
        {
            return (PostScriptName ?? "").GetHashCode() ^ Size.GetHashCode();
        }

        public FontSettings Clone()
        {
            var result = new FontSettings();
            CopyTo(result);
            return result;
        }
    }
}
