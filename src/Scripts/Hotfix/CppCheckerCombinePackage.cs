using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The combined result of the C++ code checks of one submission, as JSON text:
    /// {"TotalResult": n, "fileName": ..., "packages": [...]}. TotalResult is 1 when the code
    /// passed, 0 when it failed, -2 when it was not judged.
    /// </summary>
    public class CppCheckerCombinePackage
    {
        /// <summary>The check packages of the extended C++ input judging (none are shipped here).</summary>
        public static readonly string[] NewEXCppInputPackages = new string[0];

        public int TotalResult = -2;
        public string fileName;
        public string[] packages = new string[0];

        /// <summary>Reads a result from its JSON text; null for empty or unreadable text.</summary>
        public static CppCheckerCombinePackage NewFromJsonDataString(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonMapper.ToObject<CppCheckerCombinePackage>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ToJsonString()
        {
            return JsonMapper.ToJson(this);
        }
    }
}
