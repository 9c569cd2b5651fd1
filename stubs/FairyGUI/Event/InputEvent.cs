// Stand-in for FairyGUI's InputEvent (the UI library is not here): the touch, mouse or key of an event.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The input behind an event: position, key, wheel and click count.</summary>
    public class InputEvent
    {
        public float x;
        public float y;
        public KeyCode keyCode;
        public float mouseWheelDelta;
        public int touchId = -1;
        public int button;
        public int clickCount;

        public Vector2 position
        {
            get { return new Vector2(x, y); }
        }

        public bool isDoubleClick
        {
            get { return clickCount > 1; }
        }
    }
}
