// Stand-in for the vector-object library: one font face as found in a font file.
using Newtonsoft.Json;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class FontData
    {
        public string PostScriptName { get; set; }

        public string Family { get; set; }

        public string Style { get; set; }

        /// <summary>True for a font of the operating system, false for one of the application's font folder.</summary>
        public bool System { get; set; }

        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string FullName { get; set; }

        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public string FilePath { get; set; }

        /// <summary>Index of the face inside a font collection file.</summary>
        [JsonIgnore, System.Web.Script.Serialization.ScriptIgnore]
        public int FaceIndex { get; set; }

        public override string ToString()
        {
            return PostScriptName;
        }
    }
}
