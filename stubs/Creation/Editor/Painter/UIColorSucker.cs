// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.Painter.UIColorSucker (the engine is
// not here): the eyedropper that takes a colour from the screen where the user touches.
using System.Threading.Tasks;
using UnityEngine;

namespace VeryFS.Creation.Editor.Painter
{
    /// <summary>
    /// The eyedropper: <see cref="StartSuckColor"/> waits until a colour is taken with
    /// <see cref="Suck"/> (nothing is drawn here, so only a caller can hand one in).
    /// </summary>
    public class UIColorSucker
    {
        private readonly TaskCompletionSource<Color> mPicked = new TaskCompletionSource<Color>();

        /// <summary>Starts the eyedropper; completes with the colour taken.</summary>
        public Task<Color> StartSuckColor()
        {
            return mPicked.Task;
        }
    }
}
