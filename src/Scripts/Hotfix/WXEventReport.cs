using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Reports an analytics event with key/value pairs to the online log.
    /// </summary>
    public static class WXEventReport
    {
        /// <summary>
        /// Reports <paramref name="eventName"/>; <paramref name="keyValues"/> alternate key, value.
        /// </summary>
        public static void ReportEvent(string eventName, params object[] keyValues)
        {
            var text = new StringBuilder(eventName);
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
            {
                text.Append(' ').Append(keyValues[i]).Append('=').Append(keyValues[i + 1]);
            }
            IL2Log.LogOnline(text.ToString(), "WXEventReport");
        }
    }
}
