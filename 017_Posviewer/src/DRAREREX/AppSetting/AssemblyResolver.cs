/*
 * Lets the process load managed assemblies from extra folders: once a folder is added, an assembly
 * the runtime cannot find is looked for there as <simple name>.dll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace DRAREREX.AppSetting
{
    public static class AssemblyResolver
    {
        private static readonly List<string> _paths = new List<string>();

        public static void AddAssemblyPath(string path)
        {
            lock (_paths)
            {
                if (_paths.Count == 0)
                    AppDomain.CurrentDomain.AssemblyResolve += resolve;
                if (!_paths.Contains(path))
                    _paths.Add(path);
            }
        }

        private static Assembly resolve(object sender, ResolveEventArgs args)
        {
            string fileName = new AssemblyName(args.Name).Name + ".dll";
            lock (_paths)
            {
                foreach (string path in _paths)
                {
                    string file = Path.Combine(path, fileName);
                    if (File.Exists(file))
                        return Assembly.LoadFrom(file);
                }
            }
            return null;
        }
    }
}
