using System;
using System.Collections.Generic;
using System.Text;
using Scripts.Hotfix;

namespace Scripts.Application
{
    /// <summary>
    /// Helpers of the course back end's API client: request URLs with their query, the signature of
    /// the signed ("open") endpoints, and the snapshot of where the user is in the course.
    /// </summary>
    public class DalvoniaAPI
    {
        /// <summary>Where the user is in the course, as the question-list requests send it.</summary>
        public class UserSnapshot
        {
            public long classId;
            public long subjectId;
            public long unitId;
            public long curriculumId;
        }

        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        private static DalvoniaAPI s_inst;

        private readonly UserSnapshot _snapshot = new UserSnapshot();
        private readonly Random _random = new Random();

        /// <summary>The single instance.</summary>
        public static DalvoniaAPI Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new DalvoniaAPI();
                }
                return s_inst;
            }
        }

        /// <summary>The user's place in the course (all ids 0 until they are set).</summary>
        public UserSnapshot GetUserSnapshot()
        {
            return _snapshot;
        }

        /// <summary>
        /// <paramref name="baseUrl"/> with the parameters appended as an escaped query, e.g.
        /// "https://host/path?userId=7&amp;channel=a%20b"; no parameters give the URL unchanged.
        /// </summary>
        public string HttpRequestWithParam(string baseUrl, Dictionary<string, string> param)
        {
            if (param == null || param.Count == 0)
            {
                return baseUrl;
            }
            var sb = new StringBuilder(baseUrl);
            sb.Append(baseUrl.IndexOf('?') >= 0 ? '&' : '?');
            bool first = true;
            foreach (KeyValuePair<string, string> pair in param)
            {
                if (!first)
                {
                    sb.Append('&');
                }
                first = false;
                sb.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value ?? string.Empty));
            }
            return sb.ToString();
        }

        /// <summary><paramref name="baseUrl"/> with the user id as its query ("?userId=7").</summary>
        public string HttpRequestWithUserId(string baseUrl, long userId)
        {
            return HttpRequestWithParam(baseUrl, new Dictionary<string, string> { { "userId", userId.ToString() } });
        }

        /// <summary>The current time in milliseconds since 1970 (UTC).</summary>
        public long GetSystemTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        /// <summary>A random string of <paramref name="length"/> letters and digits (a request nonce).</summary>
        public string getRandomString(int length)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = Alphabet[_random.Next(Alphabet.Length)];
            }
            return new string(chars);
        }

        /// <summary>The kind of signature that <see cref="GetSign"/> makes, sent in the "signType" header.</summary>
        public string getSignType()
        {
            return "MD5";
        }

        /// <summary>
        /// The signature of a signed request: the MD5, as 32 upper-case hex digits, of
        /// "appId=…&amp;nonce=…&amp;timestamp=…&amp;version=…&amp;key=appKey".
        /// </summary>
        public string GetSign(string nonce, long timestamp, string appId, string appKey, int version)
        {
            string text = "appId=" + appId + "&nonce=" + nonce + "&timestamp=" + timestamp + "&version=" + version + "&key=" + appKey;
            return HttpHelper.CalculateMD5Hash(text).ToUpperInvariant();
        }
    }
}
