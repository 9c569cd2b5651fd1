// Stand-in for the block IDE's Hetu.IDE.MathUtils (the block IDE is not here): turns coordinates and
// directions between the learner's "math book" system and the stage's.
using UnityEngine;

namespace Hetu.IDE
{
    /// <summary>
    /// Coordinates between the math-book system (origin at the stage centre, y up, 3D with z up)
    /// and the stage's: 2D UI pixels (origin top left, y down, design size 1920×1080) and the 3D
    /// world (y up). Directions: the learner's 90° points right; the stage's 0° does.
    /// </summary>
    public static class MathUtils
    {
        /// <summary>The design width of the 2D stage in pixels.</summary>
        public const float StageWidth = 1920f;

        /// <summary>The design height of the 2D stage in pixels.</summary>
        public const float StageHeight = 1080f;

        /// <summary>A math-book point to a UI point.</summary>
        public static Vector2 ToUI(Vector2 mathBook)
        {
            return new Vector2(mathBook.x + StageWidth / 2f, StageHeight / 2f - mathBook.y);
        }

        /// <summary>A UI point to a math-book point.</summary>
        public static Vector2 ToMathBook(Vector2 ui)
        {
            return new Vector2(ui.x - StageWidth / 2f, StageHeight / 2f - ui.y);
        }

        /// <summary>A math-book 3D point (z up) to a world point (y up).</summary>
        public static Vector3 ToUnity(Vector3 mathBook)
        {
            return new Vector3(mathBook.x, mathBook.z, mathBook.y);
        }

        /// <summary>The learner's direction (90 = right) to the stage's rotation (0 = right).</summary>
        public static float SpritePitch2Runtime(float direction)
        {
            return direction - 90f;
        }

        /// <summary>The stage's rotation (0 = right) to the learner's direction (90 = right).</summary>
        public static float RuntimePitch2Sprite(float rotation)
        {
            return rotation + 90f;
        }
    }
}
