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

        public void SetProfile(string kind, RuntimeProfile profile)
        {
            if (kind == null)
                return;
            if (profile == null)
                _profiles.Remove(kind);
            else
                _profiles[kind] = profile;
        }
    }
}
