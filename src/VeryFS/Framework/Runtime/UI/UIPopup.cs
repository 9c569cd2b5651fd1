using System;
using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A popup view object: its <see cref="UIObject.Component"/> is a <see cref="PopupWindow"/>
    /// whose content pane is the package component.
    /// </summary>
    public class UIPopup : UIObject
    {
        /// <summary>Raised when any popup is shown (true) or hidden (false).</summary>
        public static event Action<UIPopup, bool> OnPopupShow;

        public UIPopup(string viewName, PopupWindow window)
            : base(viewName, window)
        {
            Window = window;
            window.Popup = this;
        }

        /// <summary>The popup's window.</summary>
        public PopupWindow Window { get; }

        /// <summary>Marks that the popup was already shown once (set by its callers).</summary>
        public bool wasShowPopup;

        public override bool IsShowing
        {
            get { return Window.isShowing; }
        }

        /// <summary>Shows the window centred on the stage, on top of the others.</summary>
        public override void Show(bool modal)
        {
            Window.modal = modal;
            Window.Show();
            Window.Center();
            Window.BringToFront();
        }

        public override void Hide()
        {
            Window.Hide();
        }

        internal static void RaisePopupShow(UIPopup popup, bool show)
        {
            OnPopupShow?.Invoke(popup, show);
        }
    }
}
