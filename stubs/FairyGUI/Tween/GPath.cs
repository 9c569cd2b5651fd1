// Stand-in for FairyGUI's GPath (the UI library is not here): a path through points, straight or
// Bezier between them, that gives the point at a fraction of its length.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A path of points.</summary>
    public class GPath
    {
        private readonly List<GPathPoint> _points = new List<GPathPoint>();
        private readonly List<Vector3> _samples = new List<Vector3>();
        private readonly List<float> _lengths = new List<float>();

        public float length { get; private set; }

        public void Create(GPathPoint pt1, GPathPoint pt2)
        {
            Create(new[] { pt1, pt2 });
        }

        /// <summary>Makes the path from its points and samples it.</summary>
        public void Create(IEnumerable<GPathPoint> points)
        {
            _points.Clear();
            _points.AddRange(points);
            _samples.Clear();
            _lengths.Clear();
            length = 0;
            if (_points.Count == 0)
            {
                return;
            }

            _samples.Add(_points[0].pos);
            _lengths.Add(0);
            for (int i = 0; i + 1 < _points.Count; i++)
            {
                GPathPoint a = _points[i];
                GPathPoint b = _points[i + 1];
                int steps = a.curveType == GPathPoint.CurveType.Straight ? 1 : 32;
                for (int s = 1; s <= steps; s++)
                {
                    float t = (float)s / steps;
                    Vector3 p = PointOn(a, b, t);
                    length += Vector3.Distance(_samples[_samples.Count - 1], p);
                    _samples.Add(p);
                    _lengths.Add(length);
                }
            }
        }

        private static Vector3 PointOn(GPathPoint a, GPathPoint b, float t)
        {
            float u = 1 - t;
            switch (a.curveType)
            {
                case GPathPoint.CurveType.Bezier:
                    if (b.curveType == GPathPoint.CurveType.Bezier && a.control2 != Vector3.zero)
                    {
                        return u * u * u * a.pos + 3 * u * u * t * a.control1 + 3 * u * t * t * a.control2 + t * t * t * b.pos;
                    }

                    return u * u * a.pos + 2 * u * t * a.control1 + t * t * b.pos;
                case GPathPoint.CurveType.CubicBezier:
                    return u * u * u * a.pos + 3 * u * u * t * a.control1 + 3 * u * t * t * a.control2 + t * t * t * b.pos;
                // CRSpline segments are joined by straight lines in this stub, unlike FairyGUI,
                // which runs a Catmull-Rom spline through those points.
                default:
                    return a.pos + (b.pos - a.pos) * t;
            }
        }

        public void Clear()
        {
            _points.Clear();
            _samples.Clear();
            _lengths.Clear();
            length = 0;
        }
    }
}
