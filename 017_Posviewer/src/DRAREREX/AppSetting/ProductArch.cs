/*
 * Finds the product's install root by walking up from this assembly's file location to the first
 * folder holding product.json, then builds folder paths from that root. The first successful
 * search caches the root and registers the module folder for this process's bitness with
 * AssemblyResolver and with PATH. Every path property reads Root, so any of them can start the
 * search.
 */
using System;
using System.IO;
using System.Reflection;
using DRAREREX.AppSetting;

namespace DRAREREX.AppSetting
{
    /// <summary>
    /// Implements detection and loading of product global settings
    /// </summary>
    /// <remarks>
    /// Not designed to be instantiated
    /// </remarks>
    public class ProductArch
    {
        /// <summary>
        /// Empty means the root has not been found yet, so each Root or InitRoot call searches
        /// again until product.json exists.
        /// </summary>
        private static string _root = string.Empty;

        /// <summary>
        /// Configuration file name
        /// </summary>
        private const string CONFIG_JSON_FILE_NAME = "product.json";

        /// <summary>
        /// Search and return root directory of the product folder
        /// </summary>
        public static string Root
        {
            get
            {
                if (String.IsNullOrEmpty(_root))
                {
                    InitRoot();
                }

                return _root;
            }
        }

        public static string ConfigFile
        {
            get
            {
                return Path.Combine(Root, CONFIG_JSON_FILE_NAME);
            }
        }

        public static string Modules
        {
            get
            {
                // An 8-byte pointer means a 64-bit process, which uses Modules64; 32-bit processes
                // use Modules.
                if (IntPtr.Size == 8)
                    return Path.Combine(Root, "Modules64");
                return Path.Combine(Root, "Modules");
            }
        }
        
        public static string Modules32
        {
            get
            {
                return Path.Combine(Root, "Modules");
            }
        }

        /// <summary>
        /// Search product config file, use its folder as root folder
        /// </summary>
        public static void InitRoot()
        {
            if (String.IsNullOrEmpty(_root))
            {
                _root = findConfigDir(Assembly.GetExecutingAssembly().Location);
                if (!String.IsNullOrEmpty(_root))
                {
                    // Resolve dll path, where assemblyqualifiedname.dll could be found
                    AssemblyResolver.AddAssemblyPath(Modules);
                    // Runs only on the call that first sets the root, so Modules is appended to
                    // this process's PATH once.
                    addUnmanagedPath(Modules);
                }
            }
        }

        private static String findConfigDir(String startPath)
        {
            if (String.IsNullOrEmpty(startPath))
            {
                return String.Empty;
            }

            if (System.IO.File.Exists(Path.Combine(startPath, CONFIG_JSON_FILE_NAME)))
            {
                return startPath;
            }

            // Climbs one level per call, starting with the assembly file path itself; at a drive
            // root GetDirectoryName returns null, which ends the walk with an empty result.
            return findConfigDir(Path.GetDirectoryName(startPath));
        }

        private static void addUnmanagedPath(String path)
        {
            String currentPath = Environment.GetEnvironmentVariable("PATH") ?? String.Empty;
            currentPath = String.Format("{0};{1}", currentPath, path);
            Environment.SetEnvironmentVariable("PATH", currentPath);
        }
    }
}
