// Stand-in for SimpleJSON (JSONNode): a node of a JSON tree kept as Newtonsoft.Json tokens; not the real library.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>
    /// Unlike SimpleJSON, where JSONNode is abstract and each kind of value has its own subclass,
    /// this one class wraps any Newtonsoft token, and a missing key is a node holding its parent
    /// and key instead of a separate lazy-creator type.
    /// </summary>
    public class JSONNode
    {
        // Null while the node only stands for a missing key of its parent.
        private JToken token;
        private readonly JSONNode parent;
        private readonly string key;

        private JSONNode(JToken token)
        {
            this.token = token;
        }

        private JSONNode(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        // Null when the text is empty or is not JSON.
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
                return null;
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(aJSON)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    return new JSONNode(JToken.ReadFrom(reader));
                }
            }
            catch (JsonReaderException)
            {
                // SimpleJSON's own parser throws an exception on malformed input such as too many
                // closing brackets; here the reader's error is caught and gives null.
                return null;
            }
        }

        // A missing key gives a node that equals null; setting a value on it creates it.
        public JSONNode this[string aKey]
        {
            get
            {
                JObject obj = token as JObject;
                JToken child;
                if (obj != null && obj.TryGetValue(aKey, out child))
                    return new JSONNode(child);
                return new JSONNode(this, aKey);
            }
            set
            {
                JObject obj = ObjectForWrite();
                if (obj != null)
                    obj[aKey] = value is null || value.token == null ? JValue.CreateNull() : value.token;
            }
        }

        public int AsInt
        {
            get
            {
                double d;
                return double.TryParse(Text(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                bool b;
                string text = Text();
                return bool.TryParse(text, out b) ? b : !string.IsNullOrEmpty(text);
            }
        }

        // The node's JSON text.
        public override string ToString()
        {
            return token == null ? string.Empty : token.ToString(Formatting.None);
        }

        private bool IsNull
        {
            get { return token == null || token.Type == JTokenType.Null; }
        }

        // The value as text: strings as they are, numbers and bools in JSON spelling.
        private string Text()
        {
            if (token == null)
                return string.Empty;
            JValue value = token as JValue;
            if (value == null)
                return string.Empty;
            switch (value.Type)
            {
                case JTokenType.Null:
                    return "null";
                case JTokenType.Boolean:
                    return (bool)value.Value ? "true" : "false";
                default:
                    return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
            }
        }

        // This node as an object to write into, created in its parent if it was missing.
        private JObject ObjectForWrite()
        {
            if (token == null && parent != null)
            {
                JObject created = new JObject();
                JObject holder = parent.ObjectForWrite();
                if (holder == null)
                    return null;
                holder[key] = created;
                token = created;
            }
            return token as JObject;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            JSONNode other = b as JSONNode;
            bool aNull = a is null || a.IsNull;
            bool bNull = b is null || (other is not null && other.IsNull);
            if (aNull || bNull)
                return aNull && bNull;
            return other is not null && ReferenceEquals(a.token, other.token);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return this == obj;
        }

        public override int GetHashCode()
        {
            return token == null ? 0 : token.GetHashCode();
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONNode(s == null ? JValue.CreateNull() : new JValue(s));
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Text();
        }

        public static implicit operator JSONNode(int n)
        {
            return new JSONNode(new JValue(n));
        }

        public static implicit operator JSONNode(bool b)
        {
            return new JSONNode(new JValue(b));
        }
    }
}
