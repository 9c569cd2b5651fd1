// Stand-in for Spine's Spine.Unity.SkeletonAnimation (the Spine runtime is not here): a skeleton
// component whose AnimationState moves on every frame by Time.deltaTime times timeScale, so track
// events (Complete, End) fire as in Spine; nothing is drawn.
using UnityEngine;

namespace Spine.Unity
{
    /// <summary>A skeleton component that plays animations.</summary>
    public class SkeletonAnimation : SkeletonRenderer
    {
        private AnimationState animationState;

        /// <summary>Speed factor of this component's animations.</summary>
        public float timeScale = 1f;

        /// <summary>Whether the animation set from the inspector loops.</summary>
        public bool loop;

        /// <summary>The animation state that plays on this skeleton.</summary>
        public AnimationState AnimationState
        {
            get
            {
                if (animationState == null)
                {
                    animationState = new AnimationState(SkeletonData);
                }
                return animationState;
            }
        }

        /// <summary>The animation state (Spine's field name).</summary>
        public AnimationState state
        {
            get { return AnimationState; }
        }

        /// <summary>Resets the animation state: every track is cleared.</summary>
        public void ClearState()
        {
            if (animationState != null)
            {
                animationState.ClearTracks();
            }
        }

        protected override void Advance(float deltaTime)
        {
            AnimationState.Update(deltaTime * timeScale);
        }

        // Called by the engine once a frame.
        private void Update()
        {
            Advance(Time.deltaTime);
        }
    }
}
