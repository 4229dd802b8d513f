// Stand-in for the SimpleJSON plug-in (JSON.Parse, JSONNode, JSONClass, JSONArray, JSONData): Newtonsoft.Json parses, the nodes hold and write the values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JSONNode.From(JToken.ReadFrom(reader));
            }
        }
    }

    public class JSONNode
    {
        public virtual JSONNode this[string key] { get { return null; } set { } }
        public virtual JSONNode this[int index] { get { return null; } set { } }
        public virtual string Value { get { return string.Empty; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Children { get { return Enumerable.Empty<JSONNode>(); } }

        public int AsInt { get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }
        public float AsFloat { get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; } }
        public double AsDouble { get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; } }
        public bool AsBool { get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value); } }
        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONClass AsObject { get { return this as JSONClass; } }

        public virtual void Add(string key, JSONNode item)
        {
        }

        public void Add(JSONNode item)
        {
            Add(null, item);
        }

        public virtual JSONNode Remove(string key)
        {
            return null;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal virtual void Write(StringBuilder sb)
        {
            sb.Append("null");
        }

        internal static void Write(StringBuilder sb, JSONNode node)
        {
            if (node == null)
            {
                sb.Append("null");
            }
            else
            {
                node.Write(sb);
            }
        }

        internal static JSONNode From(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var obj = new JSONClass();
                    foreach (var property in (JObject)token)
                    {
                        obj[property.Key] = From(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    var array = new JSONArray();
                    foreach (var item in token)
                    {
                        array.Add(From(item));
                    }
                    return array;
                case JTokenType.String:
                    return new JSONData((string)token);
                default:
                    return new JSONData(token.ToString(Formatting.None), false);
            }
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> _items = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            // A missing key, or a null key, gives null in this stub. SimpleJSON instead returns a
            // lazy-creator node that compares equal to null and is added under that key once
            // something is written into it, so chained reads or writes through a missing key act
            // differently here.
            get { JSONNode node; return key != null && _items.TryGetValue(key, out node) ? node : null; }
            set { _items[key] = value; }
        }

        public override int Count { get { return _items.Count; } }
        public override IEnumerable<JSONNode> Children { get { return _items.Values; } }

        public override void Add(string key, JSONNode item)
        {
            _items[key ?? Guid.NewGuid().ToString()] = item;
        }

        public override JSONNode Remove(string key)
        {
            JSONNode node;
            return _items.Remove(key, out node) ? node : null;
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('{');
            string separator = string.Empty;
            foreach (var item in _items)
            {
                sb.Append(separator);
                separator = ",";
                sb.Append(JsonConvert.ToString(item.Key)).Append(':');
                Write(sb, item.Value);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> _items = new List<JSONNode>();

        public override JSONNode this[int index]
        {
            // An out-of-range index gives null here. SimpleJSON returns a lazy-creator node that
            // compares equal to null and is appended to the array once something is written into
            // it.
            get { return index >= 0 && index < _items.Count ? _items[index] : null; }
            set
            {
                if (index >= 0 && index < _items.Count)
                {
                    _items[index] = value;
                }
                else
                {
                    _items.Add(value);
                }
            }
        }

        public override int Count { get { return _items.Count; } }
        public override IEnumerable<JSONNode> Children { get { return _items; } }

        public override void Add(string key, JSONNode item)
        {
            _items.Add(item);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < _items.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                Write(sb, _items[i]);
            }
            sb.Append(']');
        }
    }

    public class JSONData : JSONNode
    {
        string _data;
        bool _quoted;

        public JSONData(string value) : this(value, true) { }
        public JSONData(float value) : this(value.ToString("R", CultureInfo.InvariantCulture), false) { }
        public JSONData(double value) : this(value.ToString("R", CultureInfo.InvariantCulture), false) { }
        public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
        public JSONData(bool value) : this(value ? "true" : "false", false) { }

        internal JSONData(string data, bool quoted)
        {
            _data = data;
            _quoted = quoted;
        }

        public override string Value
        {
            get { return _data; }
            set { _data = value; _quoted = true; }
        }

        internal override void Write(StringBuilder sb)
        {
            sb.Append(_quoted ? JsonConvert.ToString(_data) : _data);
        }
    }
}
