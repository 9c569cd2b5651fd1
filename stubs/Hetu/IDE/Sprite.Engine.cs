// Stand-in for the block IDE's Hetu.IDE.Sprite (the block IDE is not here): the members of a
// sprite that use engine types (position, size, bounds).
using UnityEngine;

namespace Hetu.IDE
{
    public partial class Sprite
    {
        /// <summary>The sprite's position in math-book coordinates.</summary>
        public virtual Vector3 Position { get; set; }

        /// <summary>The sprite's size.</summary>
        public virtual Vector3 Size => Vector3.zero;

        /// <summary>Where the sprite may be placed (math-book coordinates).</summary>
        public virtual Bounds ConstraintBounds => new Bounds(Vector3.zero, new Vector3(MathUtils.StageWidth, MathUtils.StageHeight, 0f));
    }
}
