// Stand-in for FairyGUI's CustomEase (the UI library is not here): an easing curve given as a path
// from (0,0) to (1,1); its value at time x is the curve's y there.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>An easing curve made from path points.</summary>
    public class CustomEase
    {
        private readonly GPath _path = new GPath();

        public void Create(IEnumerable<GPathPoint> pathPoints)
        {
            _path.Create(pathPoints);
        }

        /// <summary>The curve's y at x = time (0..1).</summary>
        public float Evaluate(float time)
        {
            List<Vector3> s = _path.samples;
            if (s.Count == 0)
            {
                return time;
            }

            if (time <= s[0].x)
            {
                return s[0].y;
            }

            for (int i = 1; i < s.Count; i++)
            {
                if (s[i].x >= time)
                {
                    float dx = s[i].x - s[i - 1].x;
                    float f = dx > 0 ? (time - s[i - 1].x) / dx : 0;
                    return s[i - 1].y + (s[i].y - s[i - 1].y) * f;
                }
            }

            return s[s.Count - 1].y;
        }
    }
}
