using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The profiles of the course player's runtime, one per kind (e.g. "learning").</summary>
    public class MortonRuntime
    {
        private readonly Dictionary<string, RuntimeProfile> _profiles = new Dictionary<string, RuntimeProfile>();

        /// <summary>The present profile of <paramref name="kind"/>, or null.</summary>
        public RuntimeProfile CurrentProfile(string kind)
        {
            return kind != null && _profiles.TryGetValue(kind, out RuntimeProfile profile) ? profile : null;
        }
    }
}
