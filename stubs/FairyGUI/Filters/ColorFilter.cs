// Stand-in for FairyGUI's ColorFilter (the UI library is not here): a colour matrix filter; the
// matrix is computed and kept, nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Adjusts the colours of an object through a 4x5 matrix.</summary>
    public class ColorFilter : IFilter
    {
        private static readonly float[] Identity =
        {
            1, 0, 0, 0, 0,
            0, 1, 0, 0, 0,
            0, 0, 1, 0, 0,
            0, 0, 0, 1, 0
        };

        private readonly float[] _matrix = new float[20];

        public ColorFilter()
        {
            Reset();
        }

        public DisplayObject target { get; set; }

        public void Reset()
        {
            System.Array.Copy(Identity, _matrix, 20);
        }

        /// <summary>Adds brightness (-1..1).</summary>
        public void AdjustBrightness(float value)
        {
            Concat(new float[] { 1, 0, 0, 0, value, 0, 1, 0, 0, value, 0, 0, 1, 0, value, 0, 0, 0, 1, 0 });
        }

        /// <summary>Changes the contrast (-1..1).</summary>
        public void AdjustContrast(float value)
        {
            float s = value + 1;
            float o = 128f / 255 * (1 - s);
            Concat(new float[] { s, 0, 0, 0, o, 0, s, 0, 0, o, 0, 0, s, 0, o, 0, 0, 0, 1, 0 });
        }

        /// <summary>Tints towards a colour.</summary>
        public void Tint(Color color)
        {
            Tint(color, 1);
        }

        public void Tint(Color color, float amount)
        {
            float q = 1 - amount;
            float rA = amount * color.r;
            float gA = amount * color.g;
            float bA = amount * color.b;
            Concat(new float[]
            {
                q + rA * 0.299f, rA * 0.587f, rA * 0.114f, 0, 0,
                gA * 0.299f, q + gA * 0.587f, gA * 0.114f, 0, 0,
                bA * 0.299f, bA * 0.587f, q + bA * 0.114f, 0, 0,
                0, 0, 0, 1, 0
            });
        }

        private void Concat(float[] m)
        {
            float[] r = new float[20];
            for (int y = 0; y < 4; y++)
            {
                for (int x = 0; x < 5; x++)
                {
                    float v = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        v += m[y * 5 + k] * _matrix[k * 5 + x];
                    }

                    if (x == 4)
                    {
                        v += m[y * 5 + 4];
                    }

                    r[y * 5 + x] = v;
                }
            }

            System.Array.Copy(r, _matrix, 20);
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            target = null;
        }
    }
}
