// Stand-in for the 3D creation engine's project-wide context (the engine is not here): the members
// that use engine types: keys pressed through on-screen buttons.
using System.Collections.Generic;
using UnityEngine;

namespace VeryFS.Creation.Runtime
{
    public partial class GlobalContext
    {
        private readonly List<KeyCode> mVirtualKeys = new List<KeyCode>();

        /// <summary>The root of the project's 2D stage.</summary>
        public CreationUIRoot ui = new CreationUIRoot();

        /// <summary>Presses <paramref name="keyCode"/> as if on the keyboard (for "when key pressed" scripts).</summary>
        public void AddVirtualKeyCode(KeyCode keyCode)
        {
            mVirtualKeys.Add(keyCode);
        }
    }
}
