using System.Collections.Generic;
using SensorsAnalytics;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The default <see cref="IAeromics"/>: each event goes to the analytics SDK under its
    /// channel's name, its tags as "tag0", "tag1", … beside its properties.
    /// </summary>
    public class Aeromics : IAeromics
    {
        public void Emit(string channel, object[] tags, Dictionary<string, object> properties)
        {
            var all = properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>();
            if (tags != null)
            {
                for (int i = 0; i < tags.Length; i++)
                {
                    all["tag" + i] = tags[i];
                }
            }
            SensorsDataAPI.Track(channel, all);
        }
    }
}
