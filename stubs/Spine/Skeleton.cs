// Stand-in for the Spine runtime's Spine.Skeleton (the library is not here): a skeleton instance
// with its tint colour; nothing is drawn.
namespace Spine
{
    /// <summary>A skeleton made from <see cref="SkeletonData"/>.</summary>
    public class Skeleton
    {
        public Skeleton(SkeletonData data)
        {
            Data = data ?? new SkeletonData();
        }

        /// <summary>The setup data the skeleton was made from.</summary>
        public SkeletonData Data { get; private set; }

        /// <summary>Red tint (0..1).</summary>
        public float R { get; set; } = 1f;

        /// <summary>Green tint (0..1).</summary>
        public float G { get; set; } = 1f;

        /// <summary>Blue tint (0..1).</summary>
        public float B { get; set; } = 1f;

        /// <summary>Alpha (0..1).</summary>
        public float A { get; set; } = 1f;
    }
}
