using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Scripts.Brush
{
    /// <summary>A stroke or shape: its pen, colour, size and the track of points it goes along.</summary>
    public class BrushData : OperateBase
    {
        private readonly OperateType _operateType;

        public BrushData(OperateType operateType)
        {
            _operateType = operateType;
        }

        public override OperateType OperateType
        {
            get { return _operateType; }
        }

        public BrushType BrushType;
        public ShapeType ShapeType;
        public Color BrushColor;
        public int BrushSize;

        /// <summary>Every point of the track so far.</summary>
        public readonly List<Vector2> TrackData = new List<Vector2>();

        /// <summary>The points added since the last message was sent (at least the last point).</summary>
        public readonly List<Vector2> TmpTrackData = new List<Vector2>();

        /// <summary>Adds points to the track; they become the new <see cref="TmpTrackData"/>.</summary>
        public void AddTrack(IList<Vector2> points)
        {
            TmpTrackData.Clear();
            for (int i = 0; i < points.Count; i++)
            {
                TrackData.Add(points[i]);
                TmpTrackData.Add(points[i]);
            }
        }

        /// <summary>A track as text: "x,y;x,y;…" with up to two decimals, e.g. "12.5,30;13,31.25".</summary>
        public static string SerializeTrackData(List<Vector2> tracks)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < tracks.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }
                sb.Append(tracks[i].x.ToString("0.##", CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append(tracks[i].y.ToString("0.##", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>Reads a track written by <see cref="SerializeTrackData"/> into <paramref name="tracks"/> (cleared first).</summary>
        public static void DeserializeTrackData(string trackStr, List<Vector2> tracks)
        {
            tracks.Clear();
            if (string.IsNullOrEmpty(trackStr))
            {
                return;
            }
            foreach (string point in trackStr.Split(';'))
            {
                string[] xy = point.Split(',');
                if (xy.Length == 2
                    && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    tracks.Add(new Vector2(x, y));
                }
            }
        }
    }
}
