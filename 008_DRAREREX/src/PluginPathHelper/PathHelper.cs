/*
 * Resolves the plugin's working folders by combining the directory of the executing assembly with
 * fixed subfolder names, and recomputes the path on every call. folderSettings is where the
 * VelreRioClass constructor reads its rule file.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    public static class PathHelper
    {

        #region Consts
        const string SETTINGS_PATH = "Settings";
        const string TRANSFOR_PATH = "Transformations";
        const string PLUGIN_LOG_PATH = "Logs";
        const string PLUGIN_OUTPUT_PATH = "Temp";
        #endregion

        /// <summary>
        /// Nothing here creates the folders; callers get a path whether or not it exists.
        /// </summary>
        public static string folder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public static string folderTransformations()
        {
            return Path.Combine(folder(), TRANSFOR_PATH);
        }

        public static string folderSettings()
        {
            return Path.Combine(folder(), SETTINGS_PATH);
        }

        public static string folderLog()
        {
            return Path.Combine(folder(), PLUGIN_LOG_PATH);
        }

        public static string folderTemp()
        {
            return Path.Combine(folder(), PLUGIN_OUTPUT_PATH);
        }
    }
}
