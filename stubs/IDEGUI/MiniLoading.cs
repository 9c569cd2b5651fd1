// Stand-in for the block IDE's small loading indicator (the block IDE is not here): shown over the
// IDE while something loads.
using System;

namespace IDEGUI
{
    /// <summary>A small loading indicator: shown with <see cref="Display"/>, gone with <see cref="Dispose"/>.</summary>
    public class MiniLoading : IDisposable
    {
        /// <summary>Whether the indicator shows.</summary>
        public bool IsShowing { get; private set; }

        /// <summary>The IDE context it shows over.</summary>
        public UIContext Context { get; private set; }

        /// <summary>Shows the indicator over <paramref name="context"/>.</summary>
        public void Display(UIContext context)
        {
            Context = context;
            IsShowing = true;
        }

        /// <summary>Hides the indicator.</summary>
        public void Dispose()
        {
            IsShowing = false;
        }
    }
}
