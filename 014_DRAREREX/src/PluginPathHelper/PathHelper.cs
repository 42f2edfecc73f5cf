/*
 * Builds the plugin's working folders as children of the folder holding the assembly that contains
 * this class, so paths stay the same whatever the host's current directory is.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    /**
    * To avoid hard-coding of directories
    */
    public static class PathHelper
    {
        private const string SETTINGS_PATH = "Settings";
        private const string TRANSFOR_PATH = "Transformations";
        private const string PLUGIN_LOG_PATH = "Logs";
        private const string PLUGIN_OUTPUT_PATH = "Temp";

        public static string folder()
        {
            // Location is the loaded assembly file's path, and its directory is the base for every
            // other folder.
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
