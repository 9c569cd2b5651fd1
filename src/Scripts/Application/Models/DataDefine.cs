using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Application.Models
{
    /// <summary>Names and requests of the question-bank (mistakes book) API.</summary>
    public static class DataDefine
    {
        /// <summary>The API version segment put between the host and the path.</summary>
        public const string v3 = "/v3";

        /// <summary>The mistake type of questions got wrong in class.</summary>
        public const string ClassWrong = "classWrong";

        /// <summary>The filter-mask key of the unit content types.</summary>
        public const string unitContentTypeArg = "unitContentTypes";

        /// <summary>The filter-mask key of the unit show types.</summary>
        public const string unitShowTypeArg = "unitShowTypes";

        /// <summary>The answer of the last request made here (read it right after the awaited call).</summary>
        public static JsonData requestedData;

        /// <summary>
        /// Asks <paramref name="api"/> for the question filter masks of the subjects, content types
        /// and course categories; the answer is left in <see cref="requestedData"/>. Completes with
        /// whether a JSON answer came.
        /// </summary>
        public static async FSTask<bool> RequestQuestFilterMaskAsync(string api, Dictionary<string, string> headers, int[] subjectIds, int[] types, int[] ccIds)
        {
            var body = new JsonData();
            body["subjectIds"] = ToArray(subjectIds);
            body["types"] = ToArray(types);
            body["ccIds"] = ToArray(ccIds);
            var payload = new NetworkPayload
            {
                url = api,
                body = body.ToJson(),
                isJson = true,
                jsonType = JsonApiType.None,
                headers = headers,
            };
            CustomWebRequest request = CustomPostRequest.Post(payload);
            await request.SendAsync();
            requestedData = null;
            if (request.error != null || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                return false;
            }
            try
            {
                requestedData = JsonMapper.ToObject(request.downloadHandler.text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[DataDefine] " + api + " answered no JSON: " + e.Message);
                return false;
            }
            return requestedData != null;
        }

        private static JsonData ToArray(int[] values)
        {
            var array = new JsonData();
            array.SetJsonType(JsonType.Array);
            if (values != null)
            {
                foreach (int value in values)
                {
                    array.Add(value);
                }
            }
            return array;
        }
    }
}
