// Stand-in for ZenFulcrum Embedded Browser's ZenFulcrum.EmbeddedBrowser.JSONNode (the browser is
// not here): a JSON value as pages hand it to C# callbacks, read by key or index, converted to
// plain values and written back as JSON text (parsed and written with Newtonsoft.Json).
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenFulcrum.EmbeddedBrowser
{
    /// <summary>A JSON value: null, bool, number, string, array or object.</summary>
    public class JSONNode
    {
        private readonly JToken token;

        /// <summary>A null value.</summary>
        public JSONNode()
        {
            token = JValue.CreateNull();
        }

        /// <summary>Wraps a value: a string, number, bool, null or a JToken.</summary>
        public JSONNode(object value)
        {
            token = value == null ? JValue.CreateNull() : value as JToken ?? JToken.FromObject(value);
        }

        /// <summary>Parses JSON text.</summary>
        public static JSONNode Parse(string json)
        {
            return new JSONNode(JToken.Parse(json));
        }

        /// <summary>The value as JSON text.</summary>
        public string AsJSON
        {
            get { return token.ToString(Formatting.None); }
        }

        /// <summary>True for a null value (also a missing key or index).</summary>
        public bool IsNull
        {
            get { return token.Type == JTokenType.Null || token.Type == JTokenType.Undefined; }
        }

        /// <summary>The plain value: string, double, bool, or null (arrays and objects give their JSON text).</summary>
        public object Value
        {
            get
            {
                switch (token.Type)
                {
                    case JTokenType.String:
                        return (string)token;
                    case JTokenType.Integer:
                    case JTokenType.Float:
                        return (double)token;
                    case JTokenType.Boolean:
                        return (bool)token;
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    default:
                        return AsJSON;
                }
            }
        }

        /// <summary>Number of array items or object members (0 for other values).</summary>
        public int Count
        {
            get { return token is JContainer c ? c.Count : 0; }
        }

        /// <summary>The member named <paramref name="key"/>, or a null node.</summary>
        public JSONNode this[string key]
        {
            get
            {
                JObject o = token as JObject;
                JToken v = o != null ? o[key] : null;
                return new JSONNode(v);
            }
        }

        /// <summary>The array item at <paramref name="index"/>, or a null node.</summary>
        public JSONNode this[int index]
        {
            get
            {
                JArray a = token as JArray;
                return new JSONNode(a != null && index >= 0 && index < a.Count ? a[index] : null);
            }
        }

        /// <summary>The value as JSON text (same as <see cref="AsJSON"/>).</summary>
        public string ToJSON()
        {
            return AsJSON;
        }

        /// <summary>The value converted to <typeparamref name="T"/>.</summary>
        public T As<T>()
        {
            return token.ToObject<T>();
        }

        /// <summary>Strings give their text, other values their JSON.</summary>
        public override string ToString()
        {
            return token.Type == JTokenType.String ? (string)token : AsJSON;
        }

        public static implicit operator string(JSONNode n)
        {
            if (n == null || n.IsNull)
            {
                return null;
            }
            return n.ToString();
        }

        public static explicit operator int(JSONNode n)
        {
            return (int)n.ToDouble();
        }

        public static explicit operator long(JSONNode n)
        {
            return (long)n.ToDouble();
        }

        public static explicit operator float(JSONNode n)
        {
            return (float)n.ToDouble();
        }

        public static explicit operator double(JSONNode n)
        {
            return n.ToDouble();
        }

        public static explicit operator bool(JSONNode n)
        {
            if (n.token.Type == JTokenType.Boolean)
            {
                return (bool)n.token;
            }
            return !n.IsNull && n.ToDouble() != 0;
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONNode(value);
        }

        private double ToDouble()
        {
            switch (token.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    return (double)token;
                case JTokenType.Boolean:
                    return (bool)token ? 1 : 0;
                case JTokenType.String:
                    double d;
                    return double.TryParse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
                default:
                    return 0;
            }
        }
    }
}
