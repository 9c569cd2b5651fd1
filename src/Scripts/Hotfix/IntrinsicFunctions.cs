using System;

namespace Scripts.Hotfix
{
    /// <summary>Small conversions shared by the proxies.</summary>
    public static class IntrinsicFunctions
    {
        /// <summary>
        /// The enum member named <paramref name="name"/> (case ignored), or the enum's default
        /// (its first member) when the name is empty or no member has it.
        /// </summary>
        public static T String2Enum<T>(string name) where T : struct, Enum
        {
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out T value))
            {
                return value;
            }
            return default(T);
        }
    }
}
