// Stand-in for Spine's Spine.Unity.SkeletonDataAsset (the Spine runtime is not here): the asset a
// skeleton's data comes from, with its import scale.
using Object = UnityEngine.Object;

namespace Spine.Unity
{
    /// <summary>Holds a skeleton's data and import scale.</summary>
    public class SkeletonDataAsset : Object
    {
        /// <summary>The scale the skeleton was imported with.</summary>
        public float scale = 0.01f;

        private SkeletonData data;

        /// <summary>The skeleton data (empty: no skeleton files are read here).</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data == null)
            {
                data = new SkeletonData();
            }
            return data;
        }
    }
}
