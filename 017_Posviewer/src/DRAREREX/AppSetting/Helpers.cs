/*
 * Reads product settings from a JSON file found by checking a directory and its parents, and
 * always returns an AppSettings object. IsFound and DirPath tell callers whether a file was read
 * and from which directory. Any read or parse failure is swallowed and yields a default instance
 * marked not found.
 */
using System;
using System.IO;
using DRAREREX.Misc;

namespace DRAREREX.AppSetting
{
    internal class Helpers
    {
        public static AppSettings GetCurrentSetting(string configFilePath)
        {
            return GetCurrentSetting(Directory.GetCurrentDirectory(), configFilePath);
        }

        public static AppSettings GetCurrentSetting(string dir, string configFilePath)
        {
            bool isOut = false;
            // Checks the start directory and up to three parents. For example, from C:\a\b\c\d\e
            // it tests e, d, c and b. On a fourth miss dir is left at a, and opening the file
            // there throws and is caught.
            for (int i = 0; i < 4; i++ )
            {
                if (File.Exists(Path.Combine(dir, configFilePath)))
                {
                    break;
                }
                else
                {
                    var parent_dir = Directory.GetParent(dir);
                    if (parent_dir == null)
                    {
                        isOut = true;
                    }
                    else
                    {
                        dir = parent_dir.ToString();
                        isOut = false;
                    }
                }
            }
            ConfigFileJson configJson = null;
            if (isOut == false)
            {
                try
                {
                    using (StreamReader file = File.OpenText(Path.Combine(dir, configFilePath)))
                    {
                        Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
                        configJson = (ConfigFileJson)serializer.Deserialize(file, typeof(ConfigFileJson));
                    }
                }
                catch
                {
                    // do nothing
                }
            }
            if (configJson == null)
            {
                configJson = new ConfigFileJson();
            } 
            if (configJson.AppSettings == null)
            {
                configJson.AppSettings = new AppSettings();
                configJson.AppSettings.IsFound = false;
            }
            else
            {
                // DirPath is the directory where the walk stopped, which need not be where
                // configFilePath points when that path is rooted.
                configJson.AppSettings.IsFound = true;
                configJson.AppSettings.DirPath = dir;
            }
            return configJson.AppSettings;
        }

        private static void onError(object sender, ContainingEventArgs<Exception> e)
        {
        }
    }
}
