namespace CommonLib.Classes
{
    using System.Collections.Generic;

    /// <summary>
    /// File manager settings of a user (config.json in the user folder)
    /// </summary>
    public class FileManagesUserConfig
    {
        /// <summary>
        /// Folders the user may edit
        /// </summary>
        public List<string> AllowEditing { get; set; } = new List<string>();

        /// <summary>
        /// True when the user's own config file was loaded
        /// </summary>
        public bool IsInited { get; set; }

        /// <summary>
        /// Folders of the user's data, relative to the user folder
        /// </summary>
        public UserPaths Paths { get; set; } = new UserPaths();

        /// <summary>
        /// Turns a relative folder path into a regex that matches both separators written as backslash
        /// </summary>
        /// <param name="path">Folder path</param>
        /// <returns></returns>
        public static string NormalizePath(string path)
        {
            return path.Replace('/', '\\').Replace(@"\", @"\\");
        }

        /// <summary>
        /// Folders of the user's data by category
        /// </summary>
        public class UserPaths
        {
            public List<string> Templates { get; set; } = new List<string>();

            public List<string> Fonts { get; set; } = new List<string>();

            public List<string> UserDesigns { get; set; } = new List<string>();

            public List<string> PublicGallery { get; set; } = new List<string>();
        }
    }
}
