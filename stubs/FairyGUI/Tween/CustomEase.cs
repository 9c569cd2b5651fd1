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
    }
}
