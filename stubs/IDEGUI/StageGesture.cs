// Stand-in for the block IDE's stage gesture handler (the block IDE is not here).
using System;

namespace IDEGUI
{
    /// <summary>Touch gestures on the IDE's stage.</summary>
    public class StageGesture
    {
        /// <summary>Asked whether a buff effect is on the stage (then gestures are left to it).</summary>
        public Func<bool> HasBuffleFunc;
    }
}
