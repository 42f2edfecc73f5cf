/*
 * A message of the video system in its text form TYPE|ID|ACTION|name<value>,name<value>: the
 * source type, the source id, the action and named text parameters kept in the order they were
 * first set. In a value the characters \ < > and the line breaks are written escaped (\\ \< \> \r
 * \n); a backslash before any other character is read as itself. Sub-messages of one type (a
 * union) are kept as the parameters <type>.count and <type>.<index>, each holding a whole message
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DRAREREX.Misc
{
    public class Msg
    {
        private readonly List<string> _names = new List<string>();
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public Msg(string text)
        {
            string[] parts = (text ?? string.Empty).Split(new[] { '|' }, 4);
            SourceType = parts[0];
            SourceId = parts.Length > 1 ? parts[1] : string.Empty;
            Action = parts.Length > 2 ? parts[2] : string.Empty;
            if (parts.Length > 3)
                parseParams(parts[3]);
        }

        public Msg(string type, string id, string action)
        {
            SourceType = type;
            SourceId = id;
            Action = action;
        }

        public Msg(string type, int id, string action)
            : this(type, id.ToString(CultureInfo.InvariantCulture), action)
        {
        }

        public Msg(string type, string id, string action, string paramsText)
            : this(type, id, action)
        {
            parseParams(paramsText ?? string.Empty);
        }

        public string SourceType { get; set; }

        public string SourceId { get; set; }

        public string Action { get; private set; }

        public bool IsExists(string name)
        {
            return _values.ContainsKey(name);
        }

        /// <summary>
        /// A missing parameter reads as the empty text.
        /// </summary>
        public string GetParam(string name)
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>
        /// A missing or non-numeric parameter reads as 0.
        /// </summary>
        public int GetParamAsInt32(string name)
        {
            int value;
            return int.TryParse(GetParam(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// Flags are written 1 and 0; any number but 0 reads as true.
        /// </summary>
        public bool GetParamAsBool(string name)
        {
            return GetParamAsInt32(name) != 0;
        }

        public Guid GetParamAsGuid(string name)
        {
            Guid value;
            return Guid.TryParse(GetParam(name), out value) ? value : Guid.Empty;
        }

        public void SetParam(string name, string value)
        {
            if (!_values.ContainsKey(name))
                _names.Add(name);
            _values[name] = value ?? string.Empty;
        }

        public void SetParam(string name, int value)
        {
            SetParam(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetParam(string name, uint value)
        {
            SetParam(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetParam(string name, bool value)
        {
            SetParam(name, value ? "1" : "0");
        }

        public void SetParam(string name, Guid value)
        {
            SetParam(name, value.ToString());
        }

        public void SetParamInt(string name, int value)
        {
            SetParam(name, value);
        }

        public Msg Copy()
        {
            Msg copy = new Msg(SourceType, SourceId, Action);
            foreach (string name in _names)
                copy.SetParam(name, _values[name]);
            return copy;
        }

        /// <summary>
        /// Reads the sub-messages stored under type by SetUnion; a message without them gives an
        /// empty list.
        /// </summary>
        public List<Msg> GetUnion(string type)
        {
            List<Msg> result = new List<Msg>();
            int count = GetParamAsInt32(type + ".count");
            for (int i = 0; i < count; i++)
                result.Add(new Msg(GetParam(string.Format("{0}.{1}", type, i))));
            return result;
        }

        /// <summary>
        /// Replaces every parameter of the earlier union of this type by the given messages.
        /// </summary>
        public void SetUnion(string type, IEnumerable<Msg> msgs)
        {
            string prefix = type + ".";
            foreach (string name in _names.Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).ToList())
            {
                _names.Remove(name);
                _values.Remove(name);
            }
            int count = 0;
            foreach (Msg msg in msgs)
            {
                SetParam(string.Format("{0}.{1}", type, count), msg.ToString());
                count++;
            }
            SetParam(type + ".count", count);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(SourceType).Append('|').Append(SourceId).Append('|').Append(Action).Append('|');
            for (int i = 0; i < _names.Count; i++)
            {
                if (i > 0)
                    builder.Append(',');
                builder.Append(_names[i]).Append('<');
                foreach (char c in _values[_names[i]])
                {
                    switch (c)
                    {
                        case '\\': builder.Append(@"\\"); break;
                        case '<': builder.Append(@"\<"); break;
                        case '>': builder.Append(@"\>"); break;
                        case '\r': builder.Append(@"\r"); break;
                        case '\n': builder.Append(@"\n"); break;
                        default: builder.Append(c); break;
                    }
                }
                builder.Append('>');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads name&lt;value&gt; pairs; the separating commas and blanks around a name are
        /// skipped, and a value missing its closing bracket runs to the end of the text.
        /// </summary>
        private void parseParams(string text)
        {
            int index = 0;
            while (index < text.Length)
            {
                int open = text.IndexOf('<', index);
                if (open < 0)
                    break;
                string name = text.Substring(index, open - index).Trim().TrimStart(',').Trim();
                StringBuilder value = new StringBuilder();
                index = open + 1;
                while (index < text.Length && text[index] != '>')
                {
                    char c = text[index];
                    if (c == '\\' && index + 1 < text.Length)
                    {
                        char next = text[index + 1];
                        if (next == '\\' || next == '<' || next == '>')
                        {
                            c = next;
                            index++;
                        }
                        else if (next == 'r' || next == 'n')
                        {
                            c = next == 'r' ? '\r' : '\n';
                            index++;
                        }
                    }
                    value.Append(c);
                    index++;
                }
                SetParam(name, value.ToString());
                index++;
            }
        }
    }
}
