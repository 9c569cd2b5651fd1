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

        /// <summary>Alpha (0..1).</summary>
        public float A { get; set; } = 1f;
    }
}
