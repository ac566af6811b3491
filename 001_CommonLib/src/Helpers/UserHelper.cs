/*
 * Builds a user's config in layers: an empty config, replaced by a default file named in app
 * settings when that setting is set, then by the user's own config.json when it parses.
 * GetUserConfigById picks the user directory, then delegates to GetUserConfigByPath.
 */
namespace CommonLib.Helpers
{
    using CommonLib.Classes;
    using Newtonsoft.Json;
    using System;
    using System.Configuration;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Helper methods for user
    /// </summary>
    public static class UserHelper
    {
        /// <summary>
        /// Get user config by path
        /// </summary>
        /// <param name="userDirPath">Path to user</param>
        /// <returns></returns>
        public static FileManagesUserConfig GetUserConfigByPath(string userDirPath)
        {
            var configFilePath = Path.Combine(userDirPath, "config.json");

            var config = new FileManagesUserConfig();

            // Errors reading or parsing this default file are not caught, unlike those for the
            // user file below.
            var defaultConfigPath = ConfigurationManager.AppSettings["DefaultSimplePolygraphyUserConfigPath"];
            if (!string.IsNullOrEmpty(defaultConfigPath))
            {
                config = JsonConvert.DeserializeObject<FileManagesUserConfig>(File.ReadAllText(defaultConfigPath));
            }

            if (File.Exists(configFilePath))
            {
                var configText = File.ReadAllText(configFilePath);
                if (!string.IsNullOrEmpty(configText))
                {
                    // Any failure here, including a file that deserializes to null, is swallowed
                    // and the default or blank config is kept.
                    try
                    {
                        var userConfig = JsonConvert.DeserializeObject<FileManagesUserConfig>(configText);
                        // Only user-file paths go through NormalizePath; the default file's paths
                        // are used as read.
                        userConfig.AllowEditing = userConfig.AllowEditing.Select(FileManagesUserConfig.NormalizePath).ToList();
                        userConfig.IsInited = true;
                        config = userConfig;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return config;
        }

        /// <summary>
        /// Get user config by id
        /// </summary>
        /// <param name="userId">User id</param>
        /// <param name="customTenantFolder">Custom tenant folder</param>
        /// <returns></returns>
        public static FileManagesUserConfig GetUserConfigById(string userId, string customTenantFolder = null)
        {
            // A custom folder takes precedence and userId is then ignored.
            if (!string.IsNullOrEmpty(customTenantFolder))
            {
                return GetUserConfigByPath(customTenantFolder);
            }

            // With no TenantsRootFolder setting, user "42" resolves to TransformPath("./Users")
            // combined with "42".
            return GetUserConfigByPath(
                 Path.Combine(PathHelper.TransformPath(ConfigurationManager.AppSettings["TenantsRootFolder"] ?? "./Users"), userId));
        }
    }
}
