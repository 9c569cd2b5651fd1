using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>The "data" of a web answer ({ errCode, errMsg, data }) read as a T.</summary>
    public static class webResult<T>
    {
        /// <summary>The answer's data as a T; default when the answer is empty, has no data or does not fit T.</summary>
        public static T Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                JsonData answer = JsonMapper.ToObject(json);
                if (!answer.IsObject || !answer.ContainsKey("data") || answer["data"] == null)
                {
                    return default(T);
                }
                return JsonMapper.ToObject<T>(answer["data"].ToJson());
            }
            catch (Exception e)
            {
                Log.Warning("webResult<" + typeof(T).Name + ">.Parse: " + e.Message);
                return default(T);
            }
        }
    }
}
