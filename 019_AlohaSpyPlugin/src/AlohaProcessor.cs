/*
 * Turns the message text of one feed line into XML child elements under a transaction root, chosen
 * by the line's two-letter code through the _processElements table. Each handler matches its own
 * regex against the message and, through PostProcess, appends one element per named group, with
 * numeric groups rewritten from comma to dot decimals. Handlers also return the check number held
 * in _SelectedCheck, which persists across calls. Only the open-ticket and manager-activity
 * handlers change it, so later lines of any code are tagged with the last check seen. GetTotal
 * multiplies a price by a count for the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace AlohaSpyPlugin
{
    public class AlohaProcessor
    {
        private const string FLOAT_FROM_SEPARATOR = ",";
        private const string FLOAT_TO_SEPARATOR = ".";

        /// <summary>
        /// Check number shared by all handlers for the life of the instance. It stays empty until a
        /// TK or II line supplies one, then is reused for every later record until replaced.
        /// </summary>
        protected string _SelectedCheck = String.Empty;

        /// <summary>
        /// Maps the two-letter event code to its handler and the function number that
        /// ProcessElement.Call writes into the record; codes absent here are reported as unknown by
        /// the caller.
        /// </summary>
        public Dictionary<string, ProcessElement> _processElements = new Dictionary<string, ProcessElement>();

        /// <summary>
        /// Dot-decimal format used by GetTotal so normalised numbers parse the same regardless of
        /// the current culture.
        /// </summary>
        private NumberFormatInfo _nfi = new NumberFormatInfo();

        public AlohaProcessor()
        {
            _nfi.NumberDecimalSeparator = FLOAT_TO_SEPARATOR;

            // Function numbers 1 to 15 are fixed per code; OnII may later replace its 8 with 200,
            // 201 or 202 inside the record.
            _processElements["TX"] = new ProcessElement("1", OnTX);
            _processElements["ST"] = new ProcessElement("2", OnST);
            _processElements["EO"] = new ProcessElement("3", OnEO);
            _processElements["EI"] = new ProcessElement("4", OnEI);
            _processElements["TT"] = new ProcessElement("5", OnTT);
            _processElements["IT"] = new ProcessElement("6", OnIT);
            _processElements["TK"] = new ProcessElement("7", OnTK);
            _processElements["II"] = new ProcessElement("8", OnII);
            _processElements["VX"] = new ProcessElement("9", OnVX);
            _processElements["AM"] = new ProcessElement("10", OnAM);
            _processElements["TI"] = new ProcessElement("11", OnTI);
            _processElements["NS"] = new ProcessElement("12", OnNS);
            _processElements["CO"] = new ProcessElement("13", OnCO);
            _processElements["CH"] = new ProcessElement("14", OnCH);
            _processElements["CD"] = new ProcessElement("15", OnCD);
        }

        // CD // Cash Drawer

        private Regex regexCD = new Regex(@"Paid\sIn\s\t(?<paid_in>.+)");
        
        // CH // Change Due

        private Regex regexCH = new Regex(@"Change\sDue\t(?<change_due>.+)");

        // CO // Cash Paid Out

        private Regex regexCO = new Regex(@"Paid\sOut\s\t(?<paid_out>.+)");

        KeyValuePair<string, Type> MakeStringParam(string name)
        {
            return new KeyValuePair<string, Type>(name, typeof(String));
        }

        KeyValuePair<string, Type> MakeDoubleParam(string name)
        {
            return new KeyValuePair<string, Type>(name, typeof(Double));
        }

        /// <summary>
        /// Runs rex once against the message and appends one element per parameter, named after its
        /// regex group, so every parameter appears even when the line does not match. A Double
        /// parameter gets its group normalised, e.g. "3,75" becomes "3.75", or "0" on no match; a
        /// String parameter gets the raw group or an empty string. Returns the shared check number
        /// so handlers can return it directly.
        /// </summary>
        string PostProcess(string source, XmlDocument doc, XmlNode rootNode, Regex rex, KeyValuePair<string, Type>[] paramNames)
        {
            Match match = rex.Match(source);

            foreach (KeyValuePair<string, Type> pair in paramNames)
            {
                string groupValue = String.Empty;

                if (pair.Value == typeof(Double))
                    if (match.Success)
                        groupValue = NormalizeNumber(match.Groups[pair.Key].Value);
                    else
                        groupValue = "0";
                else if (match.Success)
                    groupValue = match.Groups[pair.Key].Value;

                XmlNode node = rootNode.AppendChild(doc.CreateElement(pair.Key));
                node.InnerText = groupValue;
            }

            return _SelectedCheck;
        }

        protected string OnCD(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexCD, new KeyValuePair<string, Type>[] { MakeDoubleParam ("paid_in" )});
        }

        protected string OnCH(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexCH, new KeyValuePair<string, Type>[] { MakeDoubleParam ("change_due" )});
        }

        /// <summary>
        /// No fields are extracted for NS and TI; the record carries only the function number, code
        /// and current check.
        /// </summary>
        protected string OnNS(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return _SelectedCheck;
        }

        protected string OnTI(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return _SelectedCheck;
        }

        protected string OnCO(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexCO, new KeyValuePair<string, Type>[] { MakeDoubleParam ("paid_out" )});
        }

        // AM // Media Types Totals

        private Regex regexAM = new Regex(@"(?<card_type>.+)\t(?<total>.+)");

        protected string OnAM(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexAM, new KeyValuePair<string, Type>[] { 
                MakeStringParam ("card_type" ), 
                MakeDoubleParam ("total" )});
        }

        // VX // Void Check Detail

        private Regex regexVX = new Regex(@"Void:\s(?<item_name>.+)\t(?<item_price>.+)\t(?<item_count>.+)");

        /// <summary>
        /// Void lines produce the same item_name, item_price and item_count elements as IT, so
        /// Process also adds an item_total for them.
        /// </summary>
        protected string OnVX(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexVX, new KeyValuePair<string, Type>[] {
                MakeStringParam ("item_name"), 
                MakeDoubleParam ("item_price" ), 
                MakeDoubleParam ("item_count" )
            });
        }

        /// <summary>
        /// Patterns for manager-activity messages, each capturing the check number that OnII
        /// records.
        /// </summary>
        Regex regexOrderSelected = new Regex(@"Order\s(?<check_number>[0-9]+)\sSelected");
        Regex regexCheckClosed = new Regex(@"Check\s(?<check_number>[0-9]+)\sClosed");
        Regex regexCheckAdded = new Regex(@"Check\s#(?<check_number>[0-9]+)\sAdded");

        // II // Manager Activity

        protected string OnII(XmlDocument doc, XmlNode rootNode, string msg)
        {
            // Event numbers 200, 201 and 202 replace the FunctionNumber text that Call wrote (8)
            // when the matching message is found; the table is rebuilt on every call.
            Dictionary<string, Regex> check_events = new Dictionary<string, Regex>();

            check_events.Add("200", regexOrderSelected);
            check_events.Add("201", regexCheckClosed);
            check_events.Add("202", regexCheckAdded);

            foreach (KeyValuePair<string, Regex> pair in check_events)
            {
                Match match = pair.Value.Match(msg);

                // Every pattern is tried, so if more than one matched, the FunctionNumber and
                // check number come from the last match enumerated. The FunctionNumber element
                // must already exist, which ProcessElement.Call ensures by appending it before the
                // handler runs.
                if (match.Success)
                {
                    XmlNode node = rootNode.SelectSingleNode(AlohaXmlParams.FUNCTIONNUMBER);
                    node.InnerText = pair.Key;
                    _SelectedCheck = match.Groups["check_number"].Value;
                }
            }

            return _SelectedCheck;
        }

        // TX // Tax Detail

        private Regex regexTX = new Regex(@"Tax\t(?<tax>.+)");

        protected string OnTX(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexTX, new KeyValuePair<string, Type>[] { MakeDoubleParam ("tax" ) });
        }

        private Regex regexEO = new Regex(@"Log Out");
        private Regex regexEI = new Regex(@"Log In\s(?<cashier_name>.+)");

        // EO // Employee Status

        protected string OnEO(XmlDocument doc, XmlNode rootNode, string msg)
        {
            // Only a Log Out message carries the current check number; any other EO text returns
            // empty, so no check_number element is written.
            if (regexEO.IsMatch(msg))
                return _SelectedCheck;

            return String.Empty;
        }

        // EI // Employee Status

        protected string OnEI(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexEI, new KeyValuePair<string, Type>[] { MakeStringParam("cashier_name") });
        }

        Regex regexST = new Regex(@"Subtotal\t(?<subtotal>.+)");
        Regex regexTK = new Regex(@"Open Ticket\s(?<check_number>[0-9]+)");
        /// <summary>
        /// One or more tabs may separate the label from the amount.
        /// </summary>
        Regex regexTT = new Regex(@"Total Due" + "\t+" + "(?<total>.+)");
        /// <summary>
        /// The groups are greedy, so the last two tabs split the fields: a message 'Burger', tab,
        /// '5,00', tab, '2' yields name 'Burger', price '5,00' and count '2'.
        /// </summary>
        Regex regexIT = new Regex(@"(?<item_name>.+)" + "\t" + "(?<item_price>.+)" + "\t" + "(?<item_count>.+)");

        // ST // Subtotal

        protected string OnST(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexST, new KeyValuePair<string, Type>[] { MakeDoubleParam ("subtotal" )});
        }

        // TK // Open Check

        protected string OnTK(XmlDocument doc, XmlNode rootNode, string msg)
        {
            // A message without an 'Open Ticket' number leaves the previously selected check in
            // place.
            Match match = regexTK.Match(msg);

            if (match.Success)
                _SelectedCheck = match.Groups["check_number"].Value;

            return _SelectedCheck;
        }

        // TT // Total Due

        protected string OnTT(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexTT, new KeyValuePair<string, Type>[] { MakeDoubleParam ("total" )});
        }

        /// <summary>
        /// Получает нормальное float-значение из строки с разделителем-запятой
        /// </summary>
        public string NormalizeNumber(string value)
        {
            // Swaps commas for dots and turns an empty string into "0", e.g. "12,50" becomes
            // "12.50"; other text passes through unchanged.
            string s = value.Replace(FLOAT_FROM_SEPARATOR, FLOAT_TO_SEPARATOR);

            if (s.Length == 0)
                s = "0";

            return s;
        }

        /// <summary>
        /// Вычисляет сумму позиции меню
        /// </summary>
        public string GetTotal(string item_price, string item_count)
        {
            // Both inputs are normalised first so comma decimals parse with _nfi. A non-numeric
            // value makes double.Parse throw, which Process reports through OnPosError. Example:
            // price "5,00" and count "2" give 5.0 × 2 = 10, returned as "10".
            string price = NormalizeNumber(item_price);
            string count = NormalizeNumber(item_count);

            double result = double.Parse(price, _nfi) * double.Parse(count, _nfi);

            // Convert.ToString uses the current culture, so any comma in the product is turned
            // back into a dot.
            return NormalizeNumber(Convert.ToString(result));
        }

        // IT // Item Sale

        protected string OnIT(XmlDocument doc, XmlNode rootNode, string msg)
        {
            return PostProcess(msg, doc, rootNode, regexIT, new KeyValuePair<string, Type>[] { 
                MakeStringParam ("item_name" ), 
                MakeDoubleParam ("item_price" ), 
                MakeDoubleParam ("item_count")
            });
        }
    }
}
