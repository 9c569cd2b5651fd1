// Stand-in for the HTTP client library's HTTP.HTTPRequestHeadersContainer (the library is not
// here): the headers a request is sent with, in the order they were added.
using System.Collections;
using System.Collections.Generic;

namespace HTTP
{
    /// <summary>The headers of a request.</summary>
    public class HTTPRequestHeadersContainer : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

        /// <summary>Adds a header (a name may be given more than once).</summary>
        public void Add(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
