/*
 * SmallRegistry: reads a value of the library's registry key
 * (HKEY_LOCAL_MACHINE\SOFTWARE\CamMonitorNativeLibrary), giving the default when it is missing.
 */
namespace CommonTools
{
    internal static class SmallRegistry
    {
        private const string KEY_NAME = @"HKEY_LOCAL_MACHINE\SOFTWARE\CamMonitorNativeLibrary";

        public static string GetValue(string name, string defaultValue)
        {
            return (Microsoft.Win32.Registry.GetValue(KEY_NAME, name, defaultValue) as string) ?? defaultValue;
        }
    }
}
