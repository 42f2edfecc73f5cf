/*
 * Builds folder paths under the directory of the assembly that contains PathHelper, with Settings,
 * Transformations, Logs and Temp as subfolders. The methods only combine paths; none of them
 * creates a folder.
 */
using System.IO;
using System.Reflection;

namespace PluginPathHelper
{
    public static class PathHelper
	{
		public static string folder()
		{
			// GetExecutingAssembly is the assembly holding this code, so paths follow where that
			// file is loaded from.
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		private const string SETTINGS_PATH = "Settings";
		public static string folderTransformations()
		{
			return Path.Combine(folder(), TRANSFOR_PATH);
		}

		private const string TRANSFOR_PATH = "Transformations";
		public static string folderSettings()
		{
			return Path.Combine(folder(), SETTINGS_PATH);
		}

		private const string PLUGIN_LOG_PATH = "Logs";
		public static string folderLog()
		{
			return Path.Combine(folder(), PLUGIN_LOG_PATH);
		}

		private const string PLUGIN_OUTPUT_PATH = "Temp";
		public static string folderTemp()
		{
			return Path.Combine(folder(), PLUGIN_OUTPUT_PATH);
		}
	}
}
