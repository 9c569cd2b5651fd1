// Stand-in for the Spine runtime's Spine.SkeletonData (the library is not here): the animations a
// skeleton has (names and lengths), without bones or images.
namespace Spine
{
    /// <summary>The setup data of a skeleton: here only its animations.</summary>
    public class SkeletonData
    {
        /// <summary>The skeleton's name.</summary>
        public string Name { get; set; }

        /// <summary>Every animation of the skeleton.</summary>
        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        /// <summary>The animation named <paramref name="animationName"/>, or null.</summary>
        public Animation FindAnimation(string animationName)
        {
            for (int i = 0; i < Animations.Count; i++)
            {
                if (Animations.Items[i].Name == animationName)
                {
                    return Animations.Items[i];
                }
            }
            return null;
        }
    }
}
