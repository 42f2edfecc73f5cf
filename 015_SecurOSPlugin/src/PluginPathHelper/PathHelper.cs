/*
 * Builds the plugin's folder paths, each under the directory of the assembly that contains
 * PathHelper. For example, folderLog returns "<dir>\Logs". Nothing here creates the folders, so
 * callers that write to them must create them first.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    public static class PathHelper
    {
        private const string SETTINGS_PATH = "Settings";
        private const string TRANSFOR_PATH = "Transformations";
        private const string PLUGIN_LOG_PATH = "Logs";
        private const string PLUGIN_OUTPUT_PATH = "Temp";

        public static string folder()
        {
            // GetExecutingAssembly refers to the assembly holding this code, not the host process.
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
