/*
 * Contract for finding library files under a base folder and loading one of them as a PluginT
 * instance.
 */
using System.Collections.Specialized;

namespace MixForward
{
    public interface IModuleLoader<PluginT> where PluginT : class
    {
        StringCollection GetDlls(string basePath);

        PluginT LoadLibrary(string fullModulePath);
    }
}
