using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>The hardware IDE's helpers: <see cref="frostyUtils"/> turns the blocks into Python.</summary>
    public static class WareManager
    {
        public static readonly FrostyUtils frostyUtils = new FrostyUtils();

        /// <summary>Turns the open block program into Python through <see cref="CodeSource"/>.</summary>
        public class FrostyUtils
        {
            /// <summary>Gives the Python of the open block program; none is set while no block IDE is open.</summary>
            public Func<FSTask<string>> CodeSource;

            /// <summary>The Python of the open block program, or null when there is none.</summary>
            public async FSTask<string> ToPython()
            {
                if (CodeSource == null)
                {
                    return null;
                }
                return await CodeSource();
            }
        }
    }
}
