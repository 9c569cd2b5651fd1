/*
 * Turns a JSON resource-update reply into a response with an error code, message, optional
 * resource version and a list of resource items. Parse returns null for blank or unparseable text.
 * Otherwise missing or null fields fall back to defaults through the Read helpers: 0 for numbers
 * and an empty string for text. Items are kept even when unusable, and IsValid lets callers filter
 * them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace HardwarePlugin.ResourceUpdate
{
    public sealed class PriviLioResourceResponse
    {
        public int ErrCode;
        public string ErrMsg = string.Empty;
        public bool HasVersion;
        public int ResourceVersion;
        public readonly List<PriviLioResourceItem> Resources = new List<PriviLioResourceItem>();

        /// <summary>
        /// A missing or null errcode also reads as 0, so a reply without that key counts as
        /// success.
        /// </summary>
        public bool IsSuccess => ErrCode == 0;

        public static PriviLioResourceResponse Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            JObject root;
            try
            {
                // JObject.Parse throws for malformed JSON and for a top-level array or value, and
                // both cases end in null.
                root = JObject.Parse(json);
            }
            catch
            {
                return null;
            }

            PriviLioResourceResponse response = new PriviLioResourceResponse
            {
                ErrCode = ReadInt(root, "errcode", 0),
                ErrMsg = ReadString(root, "errmsg")
            };

            JObject data = root["data"] as JObject;
            if (data != null)
            {
                JToken versionToken = data["resourceVersion"];
                // HasVersion separates "no version sent" from version 0; a JSON null counts as not
                // sent.
                if (versionToken != null && versionToken.Type != JTokenType.Null)
                {
                    response.HasVersion = true;
                    response.ResourceVersion = versionToken.Value<int>();
                }

                // If data or resources is absent or not of the expected JSON type, the list stays
                // empty rather than null.
                JArray resources = data["resources"] as JArray;
                if (resources != null)
                {
                    foreach (JToken token in resources)
                    {
                        // Array entries that are not objects, such as strings or nulls, are
                        // skipped instead of becoming empty items.
                        JObject obj = token as JObject;
                        if (obj == null)
                        {
                            continue;
                        }

                        response.Resources.Add(new PriviLioResourceItem
                        {
                            Id = ReadString(obj, "id"),
                            Name = ReadString(obj, "name"),
                            Type = ReadString(obj, "type"),
                            FileUrl = ReadString(obj, "fileUrl"),
                            FileName = ReadString(obj, "fileName"),
                            FileSize = ReadLong(obj, "fileSize", 0)
                        });
                    }
                }
            }

            return response;
        }

        private static int ReadInt(JObject obj, string key, int defaultValue)
        {
            JToken token = obj[key];
            // Only an absent key or JSON null gets the default; any other token goes through
            // Value<int> conversion.
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.Value<int>();
        }

        private static long ReadLong(JObject obj, string key, long defaultValue)
        {
            JToken token = obj[key];
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.Value<long>();
        }

        private static string ReadString(JObject obj, string key)
        {
            JToken token = obj[key];
            // Missing and null keys both give an empty string, so item text fields are not null
            // when they come from Parse.
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.Value<string>();
        }
    }

    public sealed class PriviLioResourceItem
    {
        public string Id;
        public string Name;
        public string Type;
        public string FileUrl;
        public string FileName;
        public long FileSize;

        /// <summary>
        /// Only FileName and FileUrl matter. For example, an item with a fileUrl but no fileName
        /// key reads FileName as "" and is invalid.
        /// </summary>
        public bool IsValid =>
            !string.IsNullOrWhiteSpace(FileName) &&
            !string.IsNullOrWhiteSpace(FileUrl);
    }
}
