namespace CommonLib.Classes
{
    /// <summary>
    /// Config file data
    /// </summary>
	public class ConfigFile
    {
        /// <summary>
        /// File title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Path
        /// </summary>
        public string Path { get; set; }
	}
}
