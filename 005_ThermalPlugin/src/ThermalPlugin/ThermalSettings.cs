/*
 * Reads function definitions from Settings/thermal_commands.xml through XmlSerializer and exposes
 * them lazily as static properties. The file is read once on first access, and the function table
 * is built from it keyed by function name. The master regular expression that splits raw data into
 * packets comes from the same file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using PluginPathHelper;

namespace ThermalPlugin
{
    /// <summary>
    /// An entry is picked by a command piece: the piece at position Index must equal Value. Number,
    /// Descr and RegExp then fill the output.
    /// </summary>
    public class ThermalEntry
    {
        [XmlElement]
        public string Number;
        [XmlElement]
        public string Descr;
        [XmlElement]
        public string RegExp;
        [XmlAttribute]
        public int Index;
        [XmlAttribute]
        public string Value;
    }
    /// <summary>
    /// Name must equal the function code exactly, because it is the dictionary key.
    /// </summary>
    public class ThermalFunction
    {
        [XmlAttribute]
        public string Name;
        [XmlElement]
        public string Number;
        [XmlElement]
        public ThermalEntry ThermalDefault;
        [XmlArray]
        public ThermalEntry[] Entries;
    }

    public class ThermalConfig
    {
        [XmlAttribute]
        public string Version;
        [XmlArray]
        public ThermalFunction[] Functions;
        //Master Regular expression
        [XmlElement]
        public string RegExp;
    }


    class ThermalSettings
    {
        #region Properties
        static ThermalConfig _config;
        public static ThermalConfig Config
        {
            get
            {
                // The result is cached in a static field, so changes to the file are not seen
                // until the process restarts.
                if (_config == null)
                {
                    var path = Path.Combine(PathHelper.folderSettings(), "thermal_commands.xml");
                    var xs = new XmlSerializer(typeof(ThermalConfig));
                    var sr = new StreamReader(path);
                    _config = xs.Deserialize(sr) as ThermalConfig;
                }
                return _config;
            }
        }
        static Dictionary<string, ThermalFunction> _function;
        public static Dictionary<string, ThermalFunction> Function
        {
            get
            {
                if (_function == null)
                {
                    // If two functions share a Name, the one later in the file replaces the
                    // earlier one.
                    _function = new Dictionary<string, ThermalFunction>();
                    if (Config != null)
                    {
                        foreach (var function in Config.Functions)
                            _function[function.Name] = function;
                    }
                }
                return _function;
            }
        }

        public static String MasterRegexp
        {
            get
            {
                // An empty pattern matches at every position, so the caller gets empty matches.
                if (Config == null) return string.Empty;
                return Config.RegExp;
            }
        }
        #endregion Properties
    }
}
