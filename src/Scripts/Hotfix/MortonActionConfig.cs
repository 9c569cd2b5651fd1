using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The course player's running actions, each filed under a keyword (e.g. "LiveClass") so
    /// that a whole group can be stopped at once.
    /// </summary>
    public class MortonActionConfig
    {
        private readonly Dictionary<string, List<Action>> _stops = new Dictionary<string, List<Action>>();

        /// <summary>Stops and forgets every action filed under the keyword.</summary>
        public void StopByKeyword(string keyword)
        {
            if (keyword == null || !_stops.TryGetValue(keyword, out var list))
            {
                return;
            }
            _stops.Remove(keyword);
            foreach (var stop in list)
            {
                stop?.Invoke();
            }
        }
    }
}
