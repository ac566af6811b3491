// Stand-in for the vector-object library: the library's message texts.
namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class Localization
    {
        public const string FileNotFound = "File with id '{0}' not found in the storage.";
        public const string InvalidFileId = "Invalid file id '{0}'.";
        public const string UnknownFileFormat = "Unknown file format of '{0}'.";
        public const string InvalidColor = "Unable to parse color '{0}'.";
        public const string FontNotFound = "Font '{0}' not found.";
    }
}
