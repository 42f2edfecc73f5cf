/*
 * Singleton view of the product installation: folder paths derived from ProductArch.Root and the
 * language culture read from product.json. The static instance is built when the type is first
 * used, so that first use runs the root search and the settings read. The culture is kept in a
 * key-value map and read back through GetValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace DRAREREX.AppSetting
{
    public class IntellectSetting
    {
        /// <summary>
        /// Directory name for tools
        /// </summary>
        private const string TOOLS_FOLDER = "Tools";

        /// <summary>
        /// Holds necessary intellect configurations from configfile 
        /// </summary>
        private Dictionary<string, string> AppConfig = new Dictionary<string, string>();

        /// <summary>
        /// Created during type initialization, so an exception thrown by the constructor reaches
        /// callers wrapped in a TypeInitializationException.
        /// </summary>
        private static IntellectSetting _settings = new IntellectSetting();

        /// <summary>
        /// Returns singleton instance of IntellectSetting class
        /// </summary>
        /// <returns>Singleton instance of IntellectSetting</returns>
        public static IntellectSetting Get()
        {
            return _settings;
        }

        /// <summary>
        /// Initializes an instance of IntellectSetting class
        /// </summary>
        public IntellectSetting()
        {
            if (!string.IsNullOrEmpty(ProductArch.ConfigFile))
            {
                // When the root was found, ConfigFile is a rooted path, so Path.Combine inside
                // GetCurrentSetting returns it unchanged at every step of its walk.
                var setting = DRAREREX.AppSetting.Helpers.GetCurrentSetting(ProductArch.ConfigFile);
                if (setting == null)
                {
                    throw new Exception("Something wrong with product.json");
                }
                AppConfig["Culture"] = setting.Culture;
            }
        }

        /// <summary>
        /// Returns Intellect installation directory
        /// </summary>
        public string IntellectPath { get { return ProductArch.Root; } }

        /// <summary>
        /// Return Localization directory
        /// </summary>
        public string LocalizationPath
        {
            get
            {
                if (IntPtr.Size == 8)
                {
                    return Path.Combine(ProductArch.Root, "Languages64");
                }
                return Path.Combine(ProductArch.Root, "Languages");
            }
        }

        /// <summary>
        /// Return directory of current localization
        /// </summary>.
        public string CurrentLocalizationPath
        {
            get
            {
                // An empty Culture makes Path.Combine return LocalizationPath itself.
                return Path.Combine(LocalizationPath, Culture);
            }
        }

        /// <summary>
        /// Returns Modules directory
        /// </summary>
        public string ModulesPath { get { return ProductArch.Modules; } }

        /// <summary>
        /// Returns Modules32 directory
        /// </summary>
        public string ModulesPath32 { get { return ProductArch.Modules32; } }

        /// <summary>
        /// Returns Tools directory
        /// </summary>
        public string ToolsPath { get { return Path.Combine(ProductArch.Root, TOOLS_FOLDER); } }

        /// <summary>
        /// Return value with specified key from configuration file
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Value or string.Empty</returns>
        public string GetValue(string key)
        {
            // Missing keys yield string.Empty instead of throwing.
            return AppConfig.ContainsKey(key) ? AppConfig[key] : string.Empty;
        }

        /// <summary>
        /// Localization name: ru-RU, en-US etc
        /// </summary>
        public string Culture { get { return GetValue("Culture"); } }

        /// <summary>
        /// Returns current configured localization
        /// </summary>
        /// <returns>CultureInfo object</returns>
        public CultureInfo IntellectCultureInfo
        {
            get
            {
                try
                {
                    // An empty name gives the invariant culture; a name CultureInfo does not
                    // recognise throws, and that is turned into null.
                    return new CultureInfo(Culture);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Needs a recognised Culture: when IntellectCultureInfo is null, this access throws
        /// NullReferenceException.
        /// </summary>
        public int LCID { get { return IntellectCultureInfo.LCID; } }

        /// <summary>
        /// Forces bit 0x400 on. ru-RU's 1049 (0x419) and en-US's 1033 (0x409) already have it and
        /// stay unchanged, while the invariant culture's 127 becomes 1151.
        /// </summary>
        public int LCIDForThread { get { return (LCID | 1024); } }
    }
}
