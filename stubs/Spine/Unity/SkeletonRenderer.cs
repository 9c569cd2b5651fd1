// Stand-in for Spine's Spine.Unity.SkeletonRenderer (the Spine runtime is not here): the component
// that holds a skeleton; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>A component that holds a <see cref="Spine.Skeleton"/>.</summary>
    public class SkeletonRenderer : MonoBehaviour
    {
        private Skeleton skeletonInstance;

        /// <summary>The asset the skeleton data comes from (none until one is given).</summary>
        public SkeletonDataAsset skeletonDataAsset;

        private SkeletonData ownData = new SkeletonDataAsset().GetSkeletonData(true);

        /// <summary>The skeleton's setup data: the data asset's, else a blank placeholder asset's.</summary>
        public SkeletonData SkeletonData
        {
            get { return skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(true) : ownData; }
            set { ownData = value ?? new SkeletonData(); }
        }

        /// <summary>The skeleton instance.</summary>
        public Skeleton Skeleton
        {
            get
            {
                if (skeletonInstance == null)
                {
                    skeletonInstance = new Skeleton(SkeletonData);
                }
                return skeletonInstance;
            }
        }

        /// <summary>The skeleton instance (Spine's field name).</summary>
        public Skeleton skeleton
        {
            get { return Skeleton; }
        }

        /// <summary>Moves the animation on by <paramref name="deltaTime"/> seconds.</summary>
        public void Update(float deltaTime)
        {
            Advance(deltaTime);
        }

        /// <summary>What one update does; the animation component overrides it.</summary>
        protected virtual void Advance(float deltaTime)
        {
        }
    }
}
