/*
 * Turns a raw byte stream into XML transactions. ProcessData scans each incoming chunk byte by
 * byte and collects the text after a '$' in a shared StringBuilder. At a carriage return or line
 * feed it splits that text on commas into fields named item0, item1 and so on. For every rule
 * loaded by the constructor it builds one TransactionBlock holding a function number, a UTC
 * timestamp and the fields that rule lists, then raises OnDataReady with the rule's terminal id.
 * The buffer and the in-record flag persist between calls, so a record may span several chunks.
 */
using ForwardContracts;
using DRAREREX.Misc;
using PluginPathHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace VelreRio
{
    public class VelreRioClass : IPosPlugin2
    {
        #region Cooecs

        /// <summary>
        /// One entry per terminal: every completed record yields one transaction for each rule,
        /// addressed to TerminalId.
        /// </summary>
        public class FenmeroRule
        {
            public string TerminalId;
            /// <summary>
            /// Field keys to copy, matched exactly against generated names such as "item0"; fields
            /// not listed are left out of that terminal's transaction.
            /// </summary>
            public string[] ItemNames;
        }

        public class FenmeroSettings
        {
            public FenmeroRule[] Rules;
        }
        #endregion

        private const string TRANSACTION_BLOCK = "TransactionBlock";
        private const string FUNCTION_NUMBER = "FunctionNumber";
        private const string TRANSACTION_TIMESTAMP = "TransactionTimestamp";
        private const string FenmeroSettingsFile = "FenmeroSettings.xml";

        #region Properties
        /// <summary>
        /// Filled once by the constructor from FenmeroSettings.xml in the Settings folder next to
        /// the assembly; a missing or malformed file makes construction throw.
        /// </summary>
        private FenmeroSettings fenmeroSettings { get; set; }

        private string folder
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }
        #endregion

        /// <summary>
        /// True between a '$' and the next line break, and kept across ProcessData calls.
        /// </summary>
        private bool _isFenmeroAllow;

        #region Conditional

        private int _currentPosition;
        private const int BUFF_LENGTH = 5 * 1024;
        #endregion

        /// <summary>
        /// Holds record text across calls until a line break ends the record.
        /// </summary>
        private readonly StringBuilder _sb = new StringBuilder();

        #region IPosPlugin
        public VelreRioClass()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(FenmeroSettings));

            using (TextReader reader = new StreamReader(Path.Combine(PathHelper.folderSettings(),FenmeroSettingsFile)))
                fenmeroSettings = (FenmeroSettings)serializer.Deserialize(reader);
        }
        
        public string GetPluginType()
        {
            return "VelreRio";
        }

        public string GetFullDescription()
        {
            return "VelreRio";
        }


        /// <summary>
        /// Does nothing at all when OnDataReady has no subscribers, so bytes arriving then are
        /// neither buffered nor parsed.
        /// </summary>
        public void ProcessData(byte[] data, PluginAdditionalInfo info)
        {
            if(OnDataReady != null)
            {
                try
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Zero bytes are skipped entirely.
                        if (data[i] != 0)
                        {
                            // A record longer than the cap is dropped.
                            if (_currentPosition > BUFF_LENGTH)
                            {
                                _currentPosition = 0;
                                _sb.Clear();
                                _isFenmeroAllow = false;
                            }

                            // The '$' marks a record start and is not itself buffered.
                            if (data[i] == '$')
                            {
                                _isFenmeroAllow = true;
                            }
                            else
                            {
                                if (_isFenmeroAllow)
                                {
                                    // A line break inside a record closes it, and the break
                                    // character is not appended.
                                    if (data[i] == 13 || data[i] == 10)
                                    {
                                        var fields = _sb.ToString().Split(',');

                                        _isFenmeroAllow = false;
                                        _sb.Clear();

                                        if (fields.Length == 0)
                                            continue;

                                        var preparedItems = new Dictionary<string, string>();

                                        // Example: buffered text "12,AB" gives item0 = "12" and
                                        // item1 = "AB".
                                        for(int j=0; j<fields.Length; ++j)
                                        {
                                            string itemName = string.Format("item{0}", j);
                                            preparedItems[itemName] = fields[j];
                                        }
                                        
                                        // Taken once, so every rule's transaction for this record
                                        // carries the same timestamp.
                                        var time = DateTime.UtcNow;
                                        foreach (var rule in fenmeroSettings.Rules)
                                        {
                                            var addition = new Dictionary<string, string>
                                            {
                                                {FUNCTION_NUMBER, "1"},
                                                {TRANSACTION_TIMESTAMP, time.ToString("yyyy-MM-ddTHH:mm:ss.fff")}
                                            };
                                            // Example: with ItemNames ["item1"] and the record
                                            // above, the block holds FunctionNumber 1,
                                            // TransactionTimestamp and item1 "AB".
                                            var acceptableKeys = preparedItems.Keys.Where(o => rule.ItemNames.Contains(o)).ToArray();
                                            foreach (var key in acceptableKeys)
                                            {
                                                addition[key] = preparedItems[key];
                                            }

                                            var blockElement = new XElement(TRANSACTION_BLOCK, addition.Select(kv => new XElement(kv.Key, kv.Value)));

                                            // Reparsed into an XmlDocument because
                                            // DataReadyEventArgs is given that type.
                                            XmlDocument xmlDoc = new XmlDocument();
                                            xmlDoc.LoadXml(blockElement.ToString());

                                            OnDataReady.Invoke(this, new DataReadyEventArgs(rule.TerminalId, xmlDoc, null));
                                        }
                                        continue;
                                    }
                                }
                                // Inside a record each byte becomes the char with the same numeric value.
                                if (_isFenmeroAllow) _currentPosition = _sb.Append(Convert.ToChar(data[i])).Length;
                            }
                        }
                    }
                }  
                catch(Exception ex)
                {
                    // Any failure stops processing the rest of this chunk, while the buffer and
                    // flag keep their current values; CSU.Call skips the report when OnPosError
                    // has no subscribers.
                    CSU.Call(this, OnPosError, new PosErrorEventArgs(ex));
                }
            }
        }

        public event EventHandler<DataReadyEventArgs> OnDataReady;
        public event EventHandler<ResponseEventArgs> OnResponse;
        public event EventHandler<PosErrorEventArgs> OnPosError;
        #endregion
    }
}
