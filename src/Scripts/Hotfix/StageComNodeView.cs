using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A node of the stage panel that keeps the place it was laid out at, so that it can be put
    /// back there after the page beside it has changed the layout.
    /// </summary>
    public class StageComNodeView
    {
        public StageComNodeView(GObject node)
        {
            Node = node;
            DefaultCoordinate = node != null ? node.xy : Vector2.zero;
        }

        /// <summary>The node shown.</summary>
        public GObject Node { get; }

        /// <summary>The place the node was laid out at.</summary>
        public Vector2 DefaultCoordinate { get; set; }

        /// <summary>Puts the node back at its default place when it has moved away.</summary>
        public void CheckAndSetCurDefaultcoordinate()
        {
            if (Node == null || Node.isDisposed)
            {
                return;
            }
            if (Node.xy != DefaultCoordinate)
            {
                Node.xy = DefaultCoordinate;
            }
        }
    }
}
