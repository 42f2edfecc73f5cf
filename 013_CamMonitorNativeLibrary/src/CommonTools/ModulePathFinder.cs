/*
 * ModulePathFinder: where the product is installed. The root is the running program's folder,
 * which holds the Modules (32-bit) and Modules64 (64-bit) folders of native libraries.
 */
using System;
using System.IO;

namespace CommonTools
{
    internal static class ModulePathFinder
    {
        public static class RootSettings
        {
            /// <summary>
            /// The program's folder, ending with a separator.
            /// </summary>
            public static string InstallPath
            {
                get
                {
                    string dir = AppDomain.CurrentDomain.BaseDirectory;
                    return dir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? dir : dir + Path.DirectorySeparatorChar;
                }
            }
        }
    }
}
