/*
 * Font file extensions without a leading dot, kept as constants in a nested struct.
 */
namespace SimplePolygraphy.Code.Model
{
    public struct CKEditorFontConstants
    {
        public struct Extensions
        {
            public const string Woff = "woff";
            public const string Woff2 = "woff2";
            public const string Otf = "otf";
            public const string Ttf = "ttf";
        }
    }
}
