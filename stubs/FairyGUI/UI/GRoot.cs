// Stand-in for FairyGUI's GRoot (the UI library is not here): the root of the UI tree, with its
// windows, popups and modal layer. Print the screen by walking GRoot.inst's children.
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The root UI object: windows, popups, modal layer and focus.</summary>
    public class GRoot : GComponent
    {
        private static GRoot _inst;
        private GGraph _modalLayer;
        private GGraph _modalLayerMultiMain;
        private GObject _modalWaitPane;
        private readonly List<GObject> _popupStack = new List<GObject>();

        /// <summary>The factor from the design size to the screen size.</summary>
        public static float contentScaleFactor = 1;

        public static GRoot inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new GRoot();
                }

                return _inst;
            }
        }

        public GRoot()
        {
            Stage.Instantiate();
            name = "GRoot";
            SetSize(Screen.width > 0 ? Screen.width : 1920, Screen.height > 0 ? Screen.height : 1080);
            onTouchBegin.AddInternal(OnTouchBeginInternal);
        }

        /// <summary>A touch outside the open popups closes them.</summary>
        private void OnTouchBeginInternal(EventContext context)
        {
            if (_popupStack.Count == 0)
            {
                return;
            }

            GObject target = context.initiator as GObject;
            if (target == null && context.initiator is DisplayObject d)
            {
                target = d.gOwner;
            }

            foreach (GObject popup in _popupStack.ToArray())
            {
                if (target != popup && !(popup is GComponent pc && pc.IsAncestorOf(target)))
                {
                    HidePopup(popup);
                }
            }
        }

        /// <summary>The object under the last touch, or null.</summary>
        public GObject touchTarget
        {
            get
            {
                DisplayObject d = Stage.inst.touchTarget;
                return d != null ? d.gOwner : null;
            }
        }

        /// <summary>The focused object, or null.</summary>
        public GObject focus
        {
            get
            {
                DisplayObject d = Stage.inst.focus;
                return d != null ? d.gOwner : null;
            }
            set { Stage.inst.SetFocus(value != null ? value.displayObject : null); }
        }

        public GGraph modalLayer
        {
            get
            {
                if (_modalLayer == null)
                {
                    _modalLayer = new GGraph();
                    _modalLayer.name = "ModalLayer";
                    // The layer is sized once to the root's current size, and no size relation to
                    // the root is added, unlike FairyGUI, which keeps the modal layer matched to
                    // the root when it resizes.
                    _modalLayer.DrawRect(width, height, 0, Color.white, UIConfig.modalLayerColor);
                }

                return _modalLayer;
            }
        }

        /// <summary>The modal layer behind a window (one layer for all).</summary>
        public GGraph GetModleLayer(GObject window)
        {
            return modalLayer;
        }

        public GGraph ModleLayerMultiMain
        {
            get
            {
                if (_modalLayerMultiMain == null)
                {
                    _modalLayerMultiMain = new GGraph();
                    _modalLayerMultiMain.name = "ModalLayerMultiMain";
                }

                return _modalLayerMultiMain;
            }
        }

        /// <summary>Shows a window: adds it (on top) and calls its OnShown.</summary>
        public void ShowWindow(Window win)
        {
            AddChild(win);
            AdjustModalLayer();
        }

        public void HideWindowImmediately(Window win)
        {
            HideWindowImmediately(win, false);
        }

        public void HideWindowImmediately(Window win, bool dispose)
        {
            if (win.parent == this)
            {
                RemoveChild(win, dispose);
            }
            else if (dispose)
            {
                win.Dispose();
            }

            AdjustModalLayer();
        }

        public void BringToFront(Window win)
        {
            if (win.parent == this)
            {
                SetChildIndex(win, numChildren - 1);
            }

            AdjustModalLayer();
        }

        /// <summary>Puts an object that sits on the root (a view, not only a window) on top of the others.</summary>
        public void BringToFront(GObject obj)
        {
            if (obj.parent == this)
            {
                SetChildIndex(obj, numChildren - 1);
            }

            AdjustModalLayer();
        }

        /// <summary>Whether a modal window is up in <paramref name="root"/> (its modal layer is shown there).</summary>
        public bool hasModalWindow(GComponent root)
        {
            if (root == null || root == this)
            {
                return _modalLayer != null && _modalLayer.parent != null;
            }
            return (_modalLayer != null && _modalLayer.parent == root)
                || (_modalLayerMultiMain != null && _modalLayerMultiMain.parent == root);
        }

        public bool modalWaiting
        {
            get { return _modalWaitPane != null && _modalWaitPane.onStage; }
        }

        public void ShowModalWait()
        {
            if (_modalWaitPane == null)
            {
                _modalWaitPane = UIConfig.globalModalWaiting != null
                    ? UIPackage.CreateObjectFromURL(UIConfig.globalModalWaiting)
                    : new GComponent();
                _modalWaitPane.name = "ModalWait";
            }

            _modalWaitPane.SetSize(width, height);
            AddChild(_modalWaitPane);
        }

        public void CloseModalWait()
        {
            if (_modalWaitPane != null && _modalWaitPane.parent != null)
            {
                RemoveChild(_modalWaitPane);
            }
        }

        public void SetModalWaitIndexTop()
        {
            if (_modalWaitPane != null && _modalWaitPane.parent == this)
            {
                SetChildIndex(_modalWaitPane, numChildren - 1);
            }
        }

        /// <summary>Puts the modal layer just below the topmost modal window, or takes it away.</summary>
        internal void AdjustModalLayer()
        {
            for (int i = numChildren - 1; i >= 0; i--)
            {
                GObject g = GetChildAt(i);
                if (g is Window w && w.modal)
                {
                    if (_modalLayer == null || _modalLayer.parent == null)
                    {
                        AddChildAt(modalLayer, i);
                    }
                    else
                    {
                        SetChildIndexBefore(_modalLayer, i);
                    }

                    return;
                }
            }

            if (_modalLayer != null && _modalLayer.parent != null)
            {
                RemoveChild(_modalLayer);
            }
        }

        public void ShowPopup(GObject popup)
        {
            ShowPopup(popup, null, PopupDirection.Auto, false);
        }

        public void ShowPopup(GObject popup, GObject target)
        {
            ShowPopup(popup, target, PopupDirection.Auto, false);
        }

        public void ShowPopup(GObject popup, GObject target, PopupDirection dir)
        {
            ShowPopup(popup, target, dir, false);
        }

        /// <summary>Shows a popup near the target (below it by default) on top of everything.</summary>
        public void ShowPopup(GObject popup, GObject target, PopupDirection dir, bool closeUntilUpEvent)
        {
            if (_popupStack.Contains(popup))
            {
                _popupStack.Remove(popup);
            }

            // The closeUntilUpEvent argument is ignored in this stub, unlike FairyGUI, which uses
            // it to hold the popup open until the touch is released.
            _popupStack.Add(popup);
            AddChild(popup);
            popup.xy = GetPoupPosition(popup, target, dir);
        }

        public Vector2 GetPoupPosition(GObject popup, GObject target)
        {
            return GetPoupPosition(popup, target, PopupDirection.Auto);
        }

        public Vector2 GetPoupPosition(GObject popup, GObject target, PopupDirection dir)
        {
            if (target == null)
            {
                return Stage.inst.touchPosition;
            }

            Vector2 pos = target.LocalToGlobal(Vector2.zero);
            if (dir == PopupDirection.Up)
            {
                return new Vector2(pos.x, pos.y - popup.height);
            }

            // Auto and every direction but Up always place the popup below the target here, with
            // no clamping to the root, unlike FairyGUI, which flips an Auto popup above the target
            // when it would run past the bottom and keeps it inside the root.
            return new Vector2(pos.x, pos.y + target.height);
        }

        public void TogglePopup(GObject popup, GObject target)
        {
            TogglePopup(popup, target, PopupDirection.Auto);
        }

        public void TogglePopup(GObject popup, GObject target, PopupDirection dir)
        {
            if (_popupStack.Contains(popup))
            {
                HidePopup(popup);
            }
            else
            {
                ShowPopup(popup, target, dir);
            }
        }

        public void HidePopup()
        {
            foreach (GObject p in _popupStack.ToArray())
            {
                HidePopup(p);
            }
        }

        public void HidePopup(GObject popup)
        {
            if (popup == null)
            {
                HidePopup();
                return;
            }

            _popupStack.Remove(popup);
            if (popup.parent == this)
            {
                RemoveChild(popup);
            }

            if (popup is Window w)
            {
                w.Hide();
            }
        }

        /// <summary>Makes an empty object of a class (not added).</summary>
        public T CreateObject<T>() where T : GObject, new()
        {
            return new T();
        }

        public void ShowKeyboard(int keyboardType, bool multiline)
        {
        }
    }
}
