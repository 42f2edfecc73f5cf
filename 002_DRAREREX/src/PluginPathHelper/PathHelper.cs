/*
 * Resolves plugin subfolders relative to the directory of the executing assembly, so the paths
 * stay beside the plugin DLL whatever the host's working directory is.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    // Класс формирования пути к различным системным файлам 
    public static class PathHelper
    {
        private const string SETTINGS_PATH = "Settings";
        private const string TRANSFOR_PATH = "Transformations";
        private const string PLUGIN_LOG_PATH = "Logs";
        private const string PLUGIN_OUTPUT_PATH = "Temp";

        // Директория плагина
        public static string folder()
        {
            // Location is the path of the loaded file, and Path.GetDirectoryName removes the file
            // name.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        // Директория трансформаций
        public static string folderTransformations()
        {
            return Path.Combine(folder(), TRANSFOR_PATH);
        }

        // Директория настроек плагина 
        public static string folderSettings()
        {
            return Path.Combine(folder(), SETTINGS_PATH);

        }

        // Директория лога плагина 
        public static string folderLog()
        {
            // PLogger creates one folder per plugin name under this directory.
            return Path.Combine(folder(), PLUGIN_LOG_PATH);

        }

        // Директория для временных файлов плагина
        public static string folderTemp()
        {
            return Path.Combine(folder(), PLUGIN_OUTPUT_PATH);
        }
    }
}
