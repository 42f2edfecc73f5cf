/*
 * Turns one parsed packet into an XML TransactionBlock document. The function code is looked up in
 * the settings' function table, and the command string is split by ';' into Command elements. The
 * first configured entry whose Index and Value match a command piece overrides the function's
 * default entry. The chosen entry supplies the name and number, and its RegExp decides how the
 * text is cut into Item elements: by its capture groups, or by splitting on carriage returns and
 * '/'.
 */
using System;
using System.Xml;
using System.Linq;
using System.Text.RegularExpressions;

namespace ThermalPlugin
{
    class ThermalConverter
    {
        /// <summary>
        /// Throws for unknown or unconfigured codes, so callers must be ready to catch. When
        /// oneLevel is true, items are added straight under TransactionBlock instead of under an
        /// Items child.
        /// </summary>
        public static XmlDocument ToXml(string command, string function, string text, bool oneLevel)
        {
            // Codes shorter than two characters are rejected before the table lookup, so an empty
            // group from the caller ends up here.
            if (function.Length < 2)
                throw new Exception(string.Format("Unknown command '{0}'", function));

            var foundFunction = default(ThermalFunction);
            if (!ThermalSettings.Function.TryGetValue(function, out foundFunction))
                throw new Exception(string.Format("Command ('{0}') not describe in thermal_commands.xml ", function));

            var transactionBlock = new XmlDocument();

            var transactionBlockNode = transactionBlock.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.TRANSACTIONBLOCK));
            var functionNumberNode = transactionBlockNode.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.FUNCTIONNUMBER));
            var functionCodeNode = transactionBlockNode.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.FUNCTIONCODE));
            var functionNameNode = transactionBlockNode.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.FUNCTIONAME));
            var functionTimestampNode = transactionBlockNode.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.TRANSACTIONTIMESTAMP));

            functionCodeNode.InnerText = function;
            functionTimestampNode.InnerText = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fff");

            // The default entry is used unless a command piece selects a more specific one below.
            var fEntry = foundFunction.ThermalDefault;
            var matchedEntry = default(ThermalEntry);
            var entries = foundFunction.Entries;

            if (!string.IsNullOrEmpty(command))
            {
                var commands = command.Split(ThermalPacketConst.COMMAND_SPLITTER);
                if (commands.Length > 0)
                {
                    for (var i = 0; i < commands.Length; i++)
                    {
                        transactionBlockNode.AppendChild(transactionBlock.CreateElement(string.Format(ThremalXmlConst.TAG_COMMAND, i))).InnerText = commands[i];

                        // Once an entry is found the search stops, so the lowest command position
                        // with a match wins. For example, with "A;B" an entry with Index 0 and
                        // Value "A" beats one with Index 1 and Value "B".
                        if (entries != null && matchedEntry == null)
                        {
                            matchedEntry = entries.FirstOrDefault(o => o.Index == i && o.Value != null && o.Value == commands[i]);
                        }
                    }
                }
            }


            if (matchedEntry != null)
            {
                fEntry = matchedEntry;
            }

            functionNameNode.InnerText = fEntry.Descr;
            functionNumberNode.InnerText = fEntry.Number;


            var itemsNode = oneLevel ? transactionBlockNode : transactionBlockNode.AppendChild(transactionBlock.CreateElement(ThremalXmlConst.TAG_ITEMS));
            if (string.IsNullOrEmpty(fEntry.RegExp))
            {
                //Filling text lines

                if (!string.IsNullOrEmpty(text))
                {
                    // For example, "x/y\rz" gives Item0 "x", Item1 "y" and Item2 "z". The counter
                    // runs on across lines, so item numbers are unique within the block.
                    var lines = text.Split(ThermalPacketConst.LINE_SPLITTER);
                    var lineCounter = 0;
                    for (var i = 0; i < lines.Length; i++)
                    {
                        var items = lines[i].Split(ThermalPacketConst.NUMBER_SPLITTER);
                        for (var j = 0; j < items.Length; j++)
                        {
                            itemsNode.AppendChild(transactionBlock.CreateElement((string.Format(ThremalXmlConst.TAG_ITEM, lineCounter)))).InnerText = items[j];
                            lineCounter++;
                        }
                    }
                }
            }
            else
            {
                //Filling groups 
                var m = Regex.Match(text, fEntry.RegExp, RegexOptions.Multiline);
                if (m.Success)
                {
                    // Group 0 is the whole match and is skipped, so in this branch numbering
                    // starts at Item1, unlike the split branch.
                    for (var i = 1; i < m.Groups.Count; i++)
                    {
                        var group = m.Groups[i];
                        var itemNode = itemsNode.AppendChild(transactionBlock.CreateElement(string.Format(ThremalXmlConst.TAG_ITEM, i)));
                        // A group that did not capture still gets an empty element, which keeps
                        // item positions stable.
                        if (!string.IsNullOrEmpty(group.Value))
                        {
                            itemNode.InnerText = group.Value;
                        }
                    }
                }
            }


            return transactionBlock;
        }
    }
}
