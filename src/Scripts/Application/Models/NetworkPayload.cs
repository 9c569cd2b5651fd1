using System;
using System.Collections.Generic;
using System.Text;

namespace Scripts.Application.Models
{
    /// <summary>
    /// What a <see cref="CustomGetRequest"/> or <see cref="CustomPostRequest"/> sends: the URL and
    /// its query, the body, and the headers.
    /// </summary>
    public class NetworkPayload
    {
        private readonly List<KeyValuePair<string, string>> _query = new List<KeyValuePair<string, string>>();

        public string url;

        /// <summary>The HTTP verb, e.g. "GET"; when empty, the request factory's own verb is used.</summary>
        public string method;

        /// <summary>The body text (sent with GET too, as the mistakes-book API expects).</summary>
        public string body;

        /// <summary>Whether the body is JSON (Content-Type application/json).</summary>
        public bool isJson;

        public JsonApiType jsonType;

        public Dictionary<string, string> headers;

        /// <summary>Adds a query parameter, e.g. AddQuery("userID", 7) gives "?userID=7".</summary>
        public void AddQuery(string name, object value)
        {
            _query.Add(new KeyValuePair<string, string>(name, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>The URL with the query parameters appended, escaped.</summary>
        public string GetFullUrl()
        {
            if (_query.Count == 0)
            {
                return url;
            }
            var sb = new StringBuilder(url);
            sb.Append(url.IndexOf('?') >= 0 ? '&' : '?');
            for (int i = 0; i < _query.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append('&');
                }
                sb.Append(Uri.EscapeDataString(_query[i].Key)).Append('=').Append(Uri.EscapeDataString(_query[i].Value ?? string.Empty));
            }
            return sb.ToString();
        }
    }
}
