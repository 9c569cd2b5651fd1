// Stand-in for FairyGUI's Window (the UI library is not here): a component shown on and hidden
// from GRoot.inst, holding its content pane.
using System;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A window: a content pane shown on GRoot.</summary>
    public class Window : GComponent
    {
        private GComponent _contentPane;
        private GObject _closeButton;
        private bool _inited;

        /// <summary>
        /// Fixed at true here; the real FairyGUI Window takes its default from
        /// UIConfig.bringWindowToFrontOnClick.
        /// </summary>
        public bool bringToFontOnClick = true;
        /// <summary>
        /// A plain field here, so setting it does nothing more; in the real FairyGUI Window,
        /// setting dragArea makes that object draggable and lets a drag on it move the window.
        /// </summary>
        public GObject dragArea;
        public GObject contentArea;
        public GComponent frame { get; private set; }

        public Window()
        {
            focusable = true;
            name = "Window";
            onTouchBegin.AddInternal(OnTouchBeginInternal);
        }

        /// <summary>A touch on a shown window brings it to the front (bringToFontOnClick).</summary>
        private void OnTouchBeginInternal(EventContext context)
        {
            if (isShowing && bringToFontOnClick)
            {
                BringToFront();
            }
        }

        /// <summary>The content of the window; its frame (child "frame") gives the close button.</summary>
        public GComponent contentPane
        {
            get { return _contentPane; }
            set
            {
                if (_contentPane != value)
                {
                    if (_contentPane != null)
                    {
                        RemoveChild(_contentPane);
                    }

                    _contentPane = value;
                    if (_contentPane != null)
                    {
                        AddChild(_contentPane);
                        SetSize(_contentPane.width, _contentPane.height);
                        _contentPane.AddRelation(this, RelationType.Size);
                        frame = _contentPane.GetChild("frame") as GComponent;
                        if (frame != null)
                        {
                            closeButton = frame.GetChild("closeButton");
                            dragArea = frame.GetChild("dragArea");
                            contentArea = frame.GetChild("contentArea");
                        }
                    }
                    else
                    {
                        frame = null;
                    }
                }
            }
        }

        public GObject closeButton
        {
            get { return _closeButton; }
            set
            {
                if (_closeButton != null)
                {
                    _closeButton.onClick.Remove(CloseEventHandler);
                }

                _closeButton = value;
                if (_closeButton != null)
                {
                    _closeButton.onClick.Add(CloseEventHandler);
                }
            }
        }

        public bool modal;

        public bool isShowing
        {
            get { return parent != null; }
        }

        public void Show()
        {
            GRoot.inst.ShowWindow(this);
        }

        /// <summary>Hides the window (through its hide animation, if any).</summary>
        public void Hide()
        {
            if (isShowing)
            {
                DoHideAnimation();
            }
        }

        public void HideImmediately()
        {
            GRoot r = parent as GRoot ?? GRoot.inst;
            r.HideWindowImmediately(this);
        }

        public void BringToFront()
        {
            GRoot r = parent as GRoot ?? GRoot.inst;
            r.BringToFront(this);
        }

        /// <summary>Calls OnInit once (on first show).</summary>
        public void Init()
        {
            // OnInit runs at once here; the real FairyGUI Window first loads any UI sources added
            // to it and runs OnInit only when they finish.
            if (_inited)
            {
                return;
            }

            _inited = true;
            OnInit();
        }

        protected virtual void OnInit()
        {
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHide()
        {
        }

        protected virtual void DoShowAnimation()
        {
            OnShown();
        }

        /// <summary>Hides right away; a subclass may play an animation first.</summary>
        protected virtual void DoHideAnimation()
        {
            HideImmediately();
        }

        internal override void OnAddedToStage()
        {
            Init();
            base.OnAddedToStage();
            DoShowAnimation();
        }

        internal override void OnRemovedFromStage()
        {
            OnHide();
            base.OnRemovedFromStage();
        }

        protected virtual void CloseEventHandler(EventContext context)
        {
            Hide();
        }

        public override void Dispose()
        {
            if (parent != null)
            {
                HideImmediately();
            }

            base.Dispose();
        }
    }
}
