/*
 * DllHelper: version of a .NET assembly file lying beside this library.
 */
using System.IO;
using System.Reflection;

namespace CommonTools
{
    internal static class DllHelper
    {
        public static string GetNetDllVersion(string fileName)
        {
            string dir = Path.GetDirectoryName(typeof(DllHelper).Assembly.Location);
            return AssemblyName.GetAssemblyName(Path.Combine(dir, fileName)).Version.ToString();
        }
    }
}
