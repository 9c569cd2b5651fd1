// Stand-in for the block IDE's input manager (the block IDE is not here): the keys that the
// on-screen touch keys hold down for the stage's blocks.
using System.Collections.Generic;
using UnityEngine;

namespace IDEGUI
{
    /// <summary>Keys held down through the on-screen touch keys.</summary>
    public class IDEInputManager
    {
        private readonly HashSet<KeyCode> touchKeysDown = new HashSet<KeyCode>();

        /// <summary>Marks a touch key as held down or released.</summary>
        public void SetTouchKeyState(KeyCode key, bool keyDown)
        {
            if (keyDown)
            {
                touchKeysDown.Add(key);
            }
            else
            {
                touchKeysDown.Remove(key);
            }
        }
    }
}
