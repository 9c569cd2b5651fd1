/*
 * Base wrapper around a FairyGUI Window held in _window. Subclasses create the window and may
 * override ViewName and the audio and lock-screen hooks. In sub-window mode, InitMultiWindow
 * registers the window with UIModule under ViewName's anchor, ties the content size to the window,
 * limits dragging to the anchor's bounds, and reports each add to stage. Dispose hides the window,
 * runs CloseCallback, disposes the window and clears both, so the callback fires at most once.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public class WindowPrompt
    {
        public System.Action CloseCallback;
        
        protected Window _window;
        
        public Window WindowView => _window;

        public bool Disposed = false;

        protected virtual string ViewName { get; } = "WindowPrompt";
        
        public WindowPrompt()
        {
        }
        
        protected virtual void InitMultiWindow()
        {
            // Does nothing until a subclass has created _window, and does nothing outside
            // sub-window mode.
            if (_window == null || !UIModule.IsSubWindowMode)
                return;
            var anchorParent = UIModule.GetAnchorParent(ViewName);
            UIModule.OnLoadEnd(_window, anchorParent, ViewName, ViewName, null);
            _window.contentPane.AddRelation(_window, RelationType.Size);
            _window.dragBounds = new Rect(anchorParent.x, anchorParent.y, anchorParent.width, anchorParent.height);
            _window.onAddedToStage.Add(OnAddToStage);
        }
        
        /// <summary>
        /// The callback runs after Hide and before Dispose, so it can still reach the window.
        /// </summary>
        public virtual void Dispose()
        {
            Debug.Log("WindowPrompt Dispose");
            _window?.Hide();
            CloseCallback?.Invoke();
            _window?.Dispose();
            Disposed = true;
            _window = null;
            CloseCallback = null;
        }
        
        public virtual void HandleAudioStopped(string audioUrl)
        {
        }
        
        public virtual void HandleAudioPlayed(string audioUrl)
        {
        }

        /// <summary>
        /// Needs a live window. After Dispose, _window is null.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return _window.position;
            }
            set
            {
                _window.position = value;
            }
        }
        
        public virtual void HandleLockScreenCmd() {}
        
        protected void OnAddToStage()
        {
            UIModule.OnAddStage(_window.contentPane, _window.contentPane.anchorParent);
        }
    }
}
