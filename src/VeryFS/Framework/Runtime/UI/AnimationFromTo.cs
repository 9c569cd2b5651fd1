using FairyGUI;
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Moves a marker of a component from one child to another with one of the component's
    /// transitions: the transition's "from" and "to" keyframes are set to the two children's
    /// marker points (a point inside each child, in the component's coordinates) and it is played.
    /// </summary>
    public class AnimationFromTo
    {
        private readonly GComponent _container;
        private readonly Vector2 _point;
        private readonly Transition _transition;

        /// <param name="container">The component that has the marker and the transition.</param>
        /// <param name="point">Where the marker sits inside a child (e.g. the child's "pt" marker).</param>
        /// <param name="transitionName">The container's transition that moves the marker.</param>
        public AnimationFromTo(GComponent container, Vector2 point, string transitionName)
        {
            _container = container;
            _point = point;
            _transition = container != null ? container.GetTransition(transitionName) : null;
        }

        /// <summary>
        /// Moves the marker from <paramref name="from"/> to <paramref name="to"/> (the same child:
        /// places it there); <paramref name="onComplete"/> is called when it has arrived.
        /// </summary>
        public void Play(GObject from, GObject to, PlayCompleteCallback onComplete)
        {
            if (_transition == null || to == null)
            {
                onComplete?.Invoke();
                return;
            }
            Vector2 start = PointOf(from ?? to);
            Vector2 end = PointOf(to);
            _transition.Stop();
            _transition.SetValue("from", start.x, start.y);
            _transition.SetValue("to", end.x, end.y);
            _transition.Play(onComplete);
        }

        private Vector2 PointOf(GObject child)
        {
            return _container.GlobalToLocal(child.LocalToGlobal(_point));
        }
    }
}
