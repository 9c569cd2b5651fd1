using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Puts a display object on the stage (as a child of <see cref="GRoot"/>) and takes it off.
    /// </summary>
    public static class GObjectStageExtensions
    {
        /// <summary>Takes the object off the stage (out of its parent); it is kept for later.</summary>
        public static void RemoveFromStage(this GObject obj)
        {
            obj.RemoveFromParent();
        }

        /// <summary>
        /// Puts the object on the stage if it is not on it; with <paramref name="toFront"/> an
        /// object already there is raised above its siblings.
        /// </summary>
        public static void AddToStage(this GObject obj, bool toFront = false)
        {
            if (obj.parent == null)
            {
                GRoot.inst.AddChild(obj);
            }
            else if (toFront)
            {
                obj.parent.SetChildIndex(obj, obj.parent.numChildren - 1);
            }
        }
    }
}
