// Stand-in for SimpleJSON: a small JSON parser and writer (JSON.Parse, JSONNode indexers, AsInt, Count, ToString,
// string conversions). Reading a missing key or index gives an empty node (Count 0, AsInt 0, string null);
// writing into it creates it, and the objects or arrays above it, in its parent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    /// <summary>
    /// Parses JSON text into a tree of JSONNode values and writes it back, with one JSONNode class
    /// for every kind of value. Parse reads one value recursively through ReadValue, ReadString,
    /// NextIs and SkipSpace, and throws FormatException with the character position when the text
    /// is malformed or anything but whitespace follows the value. Reading an absent key or index
    /// gives a detached Missing node that remembers its parent and key. Writing into that node
    /// through an indexer or AsInt turns it into an object, array or number and stores it in the
    /// parent, which attaches itself upward the same way if it is also missing. Numbers and bools
    /// keep their source text, so ToString writes them back as they were read.
    /// </summary>
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public class JSONNode
    {
        private enum Kind { Missing, Null, Bool, Number, String, Array, Object }

        private Kind _kind;
        private string _value; // text of a string, number or bool
        private List<JSONNode> _items;
        private OrderedDictionary<string, JSONNode> _fields;
        private JSONNode _parent; // where a missing node goes once it is written (key is a string or an int)
        private object _key;

        private JSONNode(Kind kind, string value = null)
        {
            _kind = kind;
            _value = value;
            if (kind == Kind.Array) _items = new List<JSONNode>();
            if (kind == Kind.Object) _fields = new OrderedDictionary<string, JSONNode>();
        }

        public JSONNode this[string key]
        {
            get
            {
                JSONNode node;
                if (_fields != null && _fields.TryGetValue(key, out node)) return node;
                return new JSONNode(Kind.Missing) { _parent = this, _key = key };
            }
            set
            {
                Become(Kind.Object);
                _fields[key] = value ?? new JSONNode(Kind.Null);
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                if (_items != null && index < _items.Count) return _items[index];
                return new JSONNode(Kind.Missing) { _parent = this, _key = index };
            }
            set
            {
                Become(Kind.Array);
                value = value ?? new JSONNode(Kind.Null);
                if (index < _items.Count) _items[index] = value;
                else _items.Add(value);
            }
        }

        public int Count
        {
            get { return _items != null ? _items.Count : _fields != null ? _fields.Count : 0; }
        }

        public int AsInt
        {
            get
            {
                double d;
                return double.TryParse(_value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
            set
            {
                bool missing = _kind == Kind.Missing;
                _kind = Kind.Number;
                _value = value.ToString(CultureInfo.InvariantCulture);
                _items = null;
                _fields = null;
                if (missing) Attach();
            }
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node._value;
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? new JSONNode(Kind.Null) : new JSONNode(Kind.String, s);
        }

        // A missing node written as an object or array becomes one and joins its parent.
        private void Become(Kind kind)
        {
            if (_kind != Kind.Missing) return;
            _kind = kind;
            if (kind == Kind.Array) _items = new List<JSONNode>();
            else _fields = new OrderedDictionary<string, JSONNode>();
            Attach();
        }

        private void Attach()
        {
            if (_parent == null) return;
            JSONNode parent = _parent;
            _parent = null;
            if (_key is string) parent[(string)_key] = this;
            else parent[(int)_key] = this;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        private void Write(StringBuilder sb)
        {
            switch (_kind)
            {
                case Kind.Bool:
                case Kind.Number:
                    sb.Append(_value);
                    break;
                case Kind.String:
                    WriteString(sb, _value);
                    break;
                case Kind.Array:
                    sb.Append('[');
                    for (int i = 0; i < _items.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        _items[i].Write(sb);
                    }
                    sb.Append(']');
                    break;
                case Kind.Object:
                    sb.Append('{');
                    bool first = true;
                    foreach (var field in _fields)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteString(sb, field.Key);
                        sb.Append(':');
                        field.Value.Write(sb);
                    }
                    sb.Append('}');
                    break;
                default:
                    sb.Append("null");
                    break;
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static JSONNode Parse(string aJSON)
        {
            int i = 0;
            JSONNode node = ReadValue(aJSON, ref i);
            SkipSpace(aJSON, ref i);
            if (i < aJSON.Length) throw Error(i);
            return node;
        }

        private static JSONNode ReadValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length) throw Error(i);
            char c = s[i];
            if (c == '{')
            {
                i++;
                var node = new JSONNode(Kind.Object);
                if (NextIs(s, ref i, '}')) return node;
                do
                {
                    if (!NextIs(s, ref i, '"')) throw Error(i);
                    string key = ReadString(s, ref i);
                    if (!NextIs(s, ref i, ':')) throw Error(i);
                    node._fields[key] = ReadValue(s, ref i);
                } while (NextIs(s, ref i, ','));
                if (!NextIs(s, ref i, '}')) throw Error(i);
                return node;
            }
            if (c == '[')
            {
                i++;
                var node = new JSONNode(Kind.Array);
                if (NextIs(s, ref i, ']')) return node;
                do node._items.Add(ReadValue(s, ref i));
                while (NextIs(s, ref i, ','));
                if (!NextIs(s, ref i, ']')) throw Error(i);
                return node;
            }
            if (c == '"')
            {
                i++;
                return new JSONNode(Kind.String, ReadString(s, ref i));
            }
            int start = i;
            while (i < s.Length && ",]} \t\r\n".IndexOf(s[i]) < 0) i++;
            string token = s.Substring(start, i - start);
            if (token == "true" || token == "false") return new JSONNode(Kind.Bool, token);
            if (token == "null") return new JSONNode(Kind.Null);
            double d;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return new JSONNode(Kind.Number, token);
            throw Error(start);
        }

        // Reads the rest of a string whose opening quote is already consumed.
        private static string ReadString(string s, ref int i)
        {
            var sb = new StringBuilder();
            while (true)
            {
                if (i >= s.Length) throw Error(i);
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (i >= s.Length) throw Error(i);
                char e = s[i++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (i + 4 > s.Length) throw Error(i);
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    default: sb.Append(e); break; // \" \\ \/
                }
            }
        }

        private static bool NextIs(string s, ref int i, char c)
        {
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == c)
            {
                i++;
                return true;
            }
            return false;
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static FormatException Error(int position)
        {
            return new FormatException("Bad JSON at character " + position);
        }
    }
}
