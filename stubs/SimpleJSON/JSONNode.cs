// Stand-in for the SimpleJSON library's SimpleJSON.JSONNode (the library is not here): a parsed JSON
// value read by key or index and converted to plain values (parsing and writing by Newtonsoft.Json).
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    /// <summary>A JSON value: object, array, string, number, bool or null.</summary>
    public class JSONNode
    {
        private readonly JToken token;

        private JSONNode(JToken token)
        {
            this.token = token ?? JValue.CreateNull();
        }

        /// <summary>Parses JSON text.</summary>
        public static JSONNode Parse(string aJSON)
        {
            return new JSONNode(JToken.Parse(aJSON));
        }

        /// <summary>The member named <paramref name="aKey"/> (a null node when missing).</summary>
        public JSONNode this[string aKey]
        {
            get
            {
                JObject o = token as JObject;
                return new JSONNode(o != null ? o[aKey] : null);
            }
        }

        /// <summary>The array item at <paramref name="aIndex"/> (a null node when missing).</summary>
        public JSONNode this[int aIndex]
        {
            get
            {
                JArray a = token as JArray;
                return new JSONNode(a != null && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);
            }
        }

        /// <summary>Number of members or items.</summary>
        public int Count
        {
            get { return token is JContainer c ? c.Count : 0; }
        }

        /// <summary>True for null (also a missing key or index).</summary>
        public bool IsNull
        {
            get { return token.Type == JTokenType.Null || token.Type == JTokenType.Undefined; }
        }

        /// <summary>The value as text (strings without quotes).</summary>
        public string Value
        {
            get
            {
                if (token.Type == JTokenType.String)
                {
                    return (string)token;
                }
                return IsNull ? "" : token.ToString(Formatting.None);
            }
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
        }

        public long AsLong
        {
            get { return (long)AsDouble; }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }

        public bool AsBool
        {
            get
            {
                if (token.Type == JTokenType.Boolean)
                {
                    return (bool)token;
                }
                bool b;
                return bool.TryParse(Value, out b) ? b : AsDouble != 0;
            }
        }

        /// <summary>The value as JSON text.</summary>
        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }
    }
}
