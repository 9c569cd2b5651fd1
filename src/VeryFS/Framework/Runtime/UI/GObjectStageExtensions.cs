using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Puts a display object back on the stage (as a child of <see cref="GRoot"/>) after
    /// <see cref="GObject.RemoveFromStage"/>.
    /// </summary>
    public static class GObjectStageExtensions
    {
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
