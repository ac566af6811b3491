/*
 * One folder entry from a listing; Size goes through the converter, so a missing or empty size
 * reads as 0 instead of failing.
 */
using Newtonsoft.Json;
using StorageStatsLib.Converters;

namespace StorageStatsLib.Models
{
    public class FolderInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Size is in bytes.
        /// </summary>
        [JsonConverter(typeof(NullOrEmptyStringToDoubleConverter))]
        public double Size { get; set; }

        public FolderInfo()
        {
            Size = 0;
            Path = string.Empty;
            Name = string.Empty;
        }
    }
}
