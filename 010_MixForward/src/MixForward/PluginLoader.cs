/*
 * Finds plugin assemblies in a directory, creates the first concrete IBasePosPlugin type in each,
 * and records which file provides each plugin type string. Callers go through the Instance
 * singleton. LoadPlugins fills the tables while raising start, progress, error and end events, and
 * GetPosTranslator later builds a fresh plugin from the recorded file. The first file found for a
 * type wins, and later files with that type are recorded as not loaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ForwardContracts;
using System.Collections.Specialized;
using System.Reflection;
using DRAREREX.Misc;

namespace MixForward
{
    public class PluginLoader
    {
        IModuleLoader<IBasePosPlugin> _loader;

        public event LoadStart OnLoadStart;
        public event LoadError OnLoadError;
        public event LoadEnd OnLoadEnd;
        public event LoadProcess OnLoadProcess;

        public static PluginLoader Instance = new PluginLoader();
        private PluginLoader() : this(new PluginModuleLoader<IBasePosPlugin>()) { }

        /// <summary>
        /// _loadedPlugins maps plugin type to file path, while _missedPlugins maps file path to
        /// type, so their key lists hold different kinds of names.
        /// </summary>
        Dictionary<string, string> _loadedPlugins = new Dictionary<string, string>();
        Dictionary<string, string> _missedPlugins = new Dictionary<string, string>();

        private PluginLoader(IModuleLoader<IBasePosPlugin> loader)
        {
            if (loader == null)
                throw new ArgumentNullException("IModuleLoader loader");

            this._loader = loader;
        }

        /// <summary>
        /// Resets the internal state of plugins Loader.
        /// </summary>
        public void Reset()
        {
            _loadedPlugins.Clear();
            _missedPlugins.Clear();
        }
        public bool IsLoadedPlugin(string type)
        {
            if (type == null)
                return false;

            return _loadedPlugins.ContainsKey(type);
        }
        public IBasePosPlugin GetPosTranslator(string type)
        {
            // A known type is loaded again from its recorded file, creating a new instance on
            // every call; unknown or null types give null.
            if (_loader != null && IsLoadedPlugin(type))
                return _loader.LoadLibrary(_loadedPlugins[type]);
            else
                return null;
        }
        public FileInfo GetPluginFileInfo(string PluginType) 
        {
            if (!String.IsNullOrEmpty(PluginType) && _loadedPlugins.ContainsKey(PluginType))
            {
                try
                {
                    // The FileInfo constructor can throw on a malformed path, and that case
                    // returns null like an unknown type.
                    return new FileInfo(_loadedPlugins[PluginType]);
                }
                catch { }
            }
            return null;
        }
        public StringCollection GetNotLoadedPlugins()
        {
            return getNames(_missedPlugins);
        }
        public StringCollection GetLoadedPluginsTypes()
        {
            return getNames(_loadedPlugins);
        }
        /// <summary>
        /// Earlier results are not cleared: without Reset in between, a second call finds each type
        /// already present and puts the same files in the missed list.
        /// </summary>
        public void LoadPlugins(string in_basePath)
        {
            if (in_basePath == null)
                throw new ArgumentNullException("string in_basePath");

            if (_loader == null)
                throw new ArgumentNullException("IModuleLoader _loader");

            StringCollection myCol = _loader.GetDlls(in_basePath);
            if (myCol == null)
                throw new ArgumentNullException("StringCollection myCol");

            if (OnLoadStart != null)
                OnLoadStart(in_basePath);

            int counter = 0;
            int total = myCol.Count;
            int processed = 0;
            foreach (var item in myCol)
            {
                if (OnLoadProcess != null)
                {
                    // Computed before counting the current file, so 4 DLLs report 0, 25, 50 and
                    // 75. An empty directory never enters the loop, so a zero total is never
                    // divided by.
                    int percent = processed * 100 / total;
                    OnLoadProcess(item, percent);
                }
                processed++;

                IBasePosPlugin plugin = null;
                plugin = _loader.LoadLibrary(item);
                if (plugin != null)
                {
                    string curType = plugin.GetPluginType();
                    if (!String.IsNullOrEmpty(curType))
                    {
                        if (_loadedPlugins.ContainsKey(curType))
                        {
                            // A duplicate type keeps the first file, and this file goes to the
                            // missed list once, keyed by its path.
                            if (_missedPlugins.ContainsKey(item)) continue;
                            _missedPlugins.Add(item, curType);
                        }
                        else
                        {
                            _loadedPlugins.Add(curType, item);
                            counter++;
                        }
                        continue;
                    }
                }

                // Reached when the file yields no plugin or the plugin reports a null or empty
                // type.
                if (OnLoadError != null)
                    OnLoadError(item);
            }

            if (OnLoadEnd != null)
                OnLoadEnd(counter);
        }
        private StringCollection getNames(Dictionary<string, string> dct)
        {
            StringCollection ret = new StringCollection();
            foreach (var kvp in dct)
            {
                ret.Add(kvp.Key);
            }
            return ret;
        }

        class PluginModuleLoader<PluginT> : IModuleLoader<PluginT> where PluginT : class
        {
            public StringCollection GetDlls(string in_basePath)
            {
                StringCollection retVal = new StringCollection();

                DirectoryInfo myDirInfo = new DirectoryInfo(in_basePath);
                // Only the top directory is searched, and a missing directory throws out of
                // LoadPlugins.
                var files = myDirInfo.GetFiles("*.dll");
                foreach (var item in files)
                {
                    retVal.Add(item.FullName);
                }

                return retVal;
            }
            public PluginT LoadLibrary(string path)
            {
                try
                {
                    Assembly myAssembly = Assembly.LoadFile(path);

                    Type[] arrTypes = myAssembly.GetTypes();
                    foreach (var type in arrTypes)
                    {
                        // Interfaces count as abstract, so only concrete classes qualify. The
                        // first match in GetTypes order is created, which needs a public
                        // parameterless constructor.
                        if (typeof(PluginT).IsAssignableFrom(type) && !type.IsAbstract)
                        {
                            return Activator.CreateInstance(type) as PluginT;
                        }
                    }
                }
                catch (Exception) { }

                // Any failure, such as an unloadable file, types that cannot be loaded or a
                // failing constructor, ends here as null.
                return null;
            }
        }
    }
}
