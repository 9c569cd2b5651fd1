// Stand-in for Spine's Spine.Unity.SkeletonDataAsset (the Spine runtime is not here, nor the app's
// skeleton files): a blank placeholder asset. Its skeleton data holds one empty animation to
// start with, "animation" (the name Spine gives a skeleton's first animation), so code that plays
// the first animation by index has one; an animation played by name is added to the data, empty,
// when first played (AnimationState). Nothing names their lengths here, so each has none and
// completes on its first update.
using Object = UnityEngine.Object;

namespace Spine.Unity
{
    /// <summary>Holds a skeleton's data and import scale.</summary>
    public class SkeletonDataAsset : Object
    {
        /// <summary>The scale the skeleton was imported with.</summary>
        public float scale = 0.01f;

        private SkeletonData data;

        /// <summary>The skeleton data: its animations, each empty.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data == null)
            {
                data = new SkeletonData();
                data.Animations.Add(new Animation("animation", 0f));
            }
            return data;
        }
    }
}
