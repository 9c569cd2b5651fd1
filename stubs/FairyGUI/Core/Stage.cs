// Stand-in for FairyGUI's Stage (the UI library is not here): the top of the display tree, the
// touch state and focus, and the frame tick that moves timers, tweens and update callbacks on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The stage: touch position, touch target, focus and the per-frame tick.</summary>
    public class Stage : Container
    {
        private static Stage _inst;
        private DisplayObject _focused;
        private readonly InputEvent _input = new InputEvent();

        public static float devicePixelRatio = 1;
        public static bool dynamicChangeTouchType;

        /// <summary>Called at the start of each tick, before timers and tweens.</summary>
        public EventCallback0 beforeUpdate;

        /// <summary>Called at the end of each tick.</summary>
        public EventCallback0 afterUpdate;

        public static Stage inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new Stage();
                }

                return _inst;
            }
        }

        public static void Instantiate()
        {
            Stage s = inst;
        }

        private Stage()
        {
            name = "Stage";
            gameObject.AddComponent<UIContentScaler>();
            EngineLoop.FrameStarted += OnFrame;
        }

        private void OnFrame()
        {
            Tick(Time.unscaledDeltaTime);
        }

        /// <summary>The last touch position, in stage (GRoot) coordinates.</summary>
        public Vector2 touchPosition { get; private set; }

        /// <summary>The display node under the last touch, or null.</summary>
        public DisplayObject touchTarget { get; set; }

        public int touchCount { get; private set; }

        /// <summary>The input of the last touch, key or wheel.</summary>
        internal InputEvent lastInput
        {
            get { return _input; }
        }

        public float scale = 1;

        public override float width
        {
            get { return GRoot.inst.width; }
            set { }
        }

        public override float height
        {
            get { return GRoot.inst.height; }
            set { }
        }

        /// <summary>The focused display node (a text input's, say), or null.</summary>
        public DisplayObject focus
        {
            get { return _focused; }
            set { SetFocus(value); }
        }

        public void SetFocus(DisplayObject newFocus)
        {
            SetFocus(newFocus, false);
        }

        /// <summary>Moves the focus, firing onFocusOut on the old and onFocusIn on the new owner.</summary>
        public void SetFocus(DisplayObject newFocus, bool byKey)
        {
            if (_focused == newFocus)
            {
                return;
            }

            DisplayObject old = _focused;
            _focused = newFocus;
            if (old != null)
            {
                old.DispatchEvent("onFocusOut");
                if (old.gOwner != null)
                {
                    old.gOwner.DispatchEvent("onFocusOut");
                }
            }

            if (newFocus != null)
            {
                newFocus.DispatchEvent("onFocusIn");
                if (newFocus.gOwner != null)
                {
                    newFocus.gOwner.DispatchEvent("onFocusIn");
                }
            }
        }

        /// <summary>Sets the touch position and state, as a touch at that point would.</summary>
        public void SetCustomInput(Vector2 screenPos, bool buttonDown)
        {
            SetCustomInput(screenPos, buttonDown, false);
        }

        public void SetCustomInput(Vector2 screenPos, bool buttonDown, bool buttonUp)
        {
            touchPosition = screenPos;
            _input.x = screenPos.x;
            _input.y = screenPos.y;
            if (buttonDown)
            {
                touchCount = 1;
            }
            else if (buttonUp)
            {
                touchCount = 0;
            }
        }

        /// <summary>Takes a touch of this object: sets the touch target, position and click count.</summary>
        public void SetTouchTarget(GObject target, int clickCount)
        {
            touchTarget = target != null ? target.displayObject : null;
            _input.clickCount = clickCount;
            if (target != null)
            {
                Vector2 pt = target.LocalToGlobal(new Vector2(target.width / 2, target.height / 2));
                touchPosition = pt;
                _input.x = pt.x;
                _input.y = pt.y;
                // The mouse is where it taps (the engine counts its y from the bottom).
                Input.mousePosition = new Vector3(pt.x, Screen.height - pt.y, 0);
            }
        }

        public void ResetInputState()
        {
            touchCount = 0;
            _input.clickCount = 0;
        }

        public void RemoveTouchMonitor(EventDispatcher target)
        {
        }

        /// <summary>The topmost visible, touchable UI node at a stage point, or null.</summary>
        public DisplayObject HitTest(Vector2 stagePoint, bool forTouch)
        {
            GObject hit = HitTest(GRoot.inst, stagePoint);
            return hit != null ? hit.displayObject : null;
        }

        private static GObject HitTest(GObject obj, Vector2 pt)
        {
            if (!obj.visible || !obj.touchable)
            {
                return null;
            }

            if (obj is GComponent com)
            {
                for (int i = com.numChildren - 1; i >= 0; i--)
                {
                    GObject hit = HitTest(com.GetChildAt(i), pt);
                    if (hit != null)
                    {
                        return hit;
                    }
                }
            }

            Vector2 local = obj.GlobalToLocal(pt);
            return local.x >= 0 && local.y >= 0 && local.x < obj.width && local.y < obj.height ? obj : null;
        }

        public void RegisterCursor(string cursorName, Texture2D texture, Vector2 hotspot)
        {
        }

        /// <summary>Runs one frame of the UI (at the start of each engine frame): beforeUpdate, timers,
        /// tweens, onUpdate of every node, afterUpdate.</summary>
        internal void Tick(float deltaTime)
        {
            if (beforeUpdate != null)
            {
                beforeUpdate();
            }

            Timers.inst.Update(deltaTime);
            GTween.Update(deltaTime);
            if (onUpdate != null)
            {
                onUpdate();
            }

            List<DisplayObject> nodes = new List<DisplayObject>();
            Collect(GRoot.inst, nodes);
            foreach (DisplayObject d in nodes)
            {
                if (d.onUpdate != null && !d.isDisposed)
                {
                    d.onUpdate();
                }
            }

            if (afterUpdate != null)
            {
                afterUpdate();
            }
        }

        private static void Collect(GObject obj, List<DisplayObject> nodes)
        {
            nodes.Add(obj.displayObject);
            if (obj is GComponent com)
            {
                foreach (GObject child in com._children)
                {
                    Collect(child, nodes);
                }
            }
        }
    }
}
