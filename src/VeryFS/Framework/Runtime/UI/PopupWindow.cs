using System;
using FairyGUI;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The window a popup view is shown in: its content pane is the package component. Buttons
    /// linked with <see cref="LinkButtonResult"/> set <see cref="result"/> and hide it; whoever
    /// opened it (VeryFacade.ShowWindowAsync) gets <see cref="result"/> when it hides.
    /// </summary>
    public class PopupWindow : Window
    {
        public const int RESULT_CANCEL = 0;
        public const int RESULT_OK = 1;
        public const int RESULT_CLOSE = -1;

        /// <summary>Result values some popups use.</summary>
        public enum Result
        {
            modalClickClose = -1,
            Cancel = 0,
            Confirm = 1,
        }

        /// <summary>The show animation of every popup that has none of its own (null: none).</summary>
        public static Action<PopupWindow> CustomShowAnimation;

        /// <summary>The hide animation of every popup that has none of its own (null: none).</summary>
        public static Action<PopupWindow> CustomHideAnimation;

        private FSTaskCompletionSource<int> _hidden;

        /// <summary>The value handed to whoever opened the popup when it hides.</summary>
        public int result;

        /// <summary>
        /// Whether the popup may be centred on the screen; callers that place it themselves (the
        /// sub-window) turn it off.
        /// </summary>
        public bool setCenter = true;

        /// <summary>
        /// This popup's show animation; it must call <see cref="CallOnShown"/> when done. An empty
        /// one shows the popup without animation.
        /// </summary>
        public Action<PopupWindow> onShowAnimation;

        /// <summary>This popup's hide animation; it must call <see cref="Window.HideImmediately"/> when done.</summary>
        public Action<PopupWindow> onHideAnimation;

        /// <summary>Raised after the popup is shown.</summary>
        public event Action Shown;

        /// <summary>Raised after the popup is hidden.</summary>
        public event Action Hidden;

        public PopupWindow()
        {
            bringToFontOnClick = true;
        }

        /// <summary>The view object this window belongs to.</summary>
        public UIPopup Popup { get; internal set; }

        /// <summary>Ends a show animation: the popup counts as shown from here.</summary>
        public Action CallOnShown
        {
            get { return OnShown; }
        }

        /// <summary>
        /// Makes the content child named <paramref name="buttonName"/> close the popup with
        /// <paramref name="value"/> as its result.
        /// </summary>
        public void LinkButtonResult(string buttonName, int value = RESULT_CANCEL)
        {
            GObject child = contentPane != null ? contentPane.GetChild(buttonName) : null;
            if (child == null)
            {
                return;
            }
            child.onClick.Set(() =>
            {
                result = value;
                Hide();
            });
        }

        /// <summary>As the int overload, with one of the <see cref="Result"/> values.</summary>
        public void LinkButtonResult(string buttonName, Result value)
        {
            LinkButtonResult(buttonName, (int)value);
        }

        /// <summary>Completes with <see cref="result"/> the next time the popup hides.</summary>
        public FSTask<int> WaitForHide()
        {
            if (_hidden == null)
            {
                _hidden = new FSTaskCompletionSource<int>();
            }
            return _hidden.Task;
        }

        protected override void DoShowAnimation()
        {
            if (onShowAnimation != null)
            {
                onShowAnimation(this);
            }
            else if (CustomShowAnimation != null)
            {
                CustomShowAnimation(this);
            }
            else
            {
                OnShown();
            }
        }

        protected override void DoHideAnimation()
        {
            if (onHideAnimation != null)
            {
                onHideAnimation(this);
            }
            else if (CustomHideAnimation != null)
            {
                CustomHideAnimation(this);
            }
            else
            {
                HideImmediately();
            }
        }

        protected override void OnShown()
        {
            base.OnShown();
            Shown?.Invoke();
            if (Popup != null)
            {
                UIPopup.RaisePopupShow(Popup, true);
            }
        }

        protected override void OnHide()
        {
            base.OnHide();
            Hidden?.Invoke();
            if (Popup != null)
            {
                UIPopup.RaisePopupShow(Popup, false);
            }
            FSTaskCompletionSource<int> hidden = _hidden;
            _hidden = null;
            hidden?.TrySetResult(result);
        }
    }
}
