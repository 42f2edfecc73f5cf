/*
 * Resolves the plugin's working folders, named Settings, Transformations, Logs and Temp, under the
 * directory of the executing assembly. The folders therefore follow the plugin file rather than
 * the process's current directory, and none of them is created or checked here.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    public static class PathHelper
    {
        const string SETTINGS_PATH = "Settings";
        const string TRANSFOR_PATH = "Transformations";
        const string PLUGIN_LOG_PATH = "Logs";
        const string PLUGIN_OUTPUT_PATH = "Temp";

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
