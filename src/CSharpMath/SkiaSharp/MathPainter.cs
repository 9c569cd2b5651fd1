// Stand-in for CSharpMath's CSharpMath.SkiaSharp.MathPainter (no registry serves the library): it
// measures nothing and draws nothing. It lives in src/, not stubs/, because it builds on the served
// SkiaSharp package, which only the hot-update assembly references.
using System.Drawing;
using SkiaSharp;

namespace CSharpMath.SkiaSharp
{
    /// <summary>Paints a LaTeX formula onto a Skia canvas (here: an empty formula of no size).</summary>
    public class MathPainter
    {
        /// <summary>The font size of the formula, in pixels.</summary>
        public float FontSize { get; set; } = 14f;

        /// <summary>The colour of the formula's glyphs.</summary>
        public SKColor TextColor { get; set; } = SKColors.Black;

        /// <summary>The LaTeX source of the formula.</summary>
        public string LaTeX { get; set; }

        /// <summary>The bounds of the formula relative to its baseline origin (here always empty).</summary>
        public RectangleF Measure()
        {
            return RectangleF.Empty;
        }

        /// <summary>Draws the formula with its origin at (<paramref name="x"/>, <paramref name="y"/>) (here nothing is drawn).</summary>
        public void Draw(SKCanvas canvas, float x, float y)
        {
        }
    }
}
