using System;
using FairyGUI;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A message box ("MsgBox.Common", or another MsgBox* view): a title, a prompt and up to three buttons
    /// ("okButton" result 1, "cancelButton" result 0, "closeButton" result -1), reused by every
    /// call of <see cref="UIModule.MsgBox"/>.
    /// </summary>
    public class UIMsgBox : UIPopup
    {
        /// <summary>The window of the message box once it was made (null before).</summary>
        public static MsgBoxWindow WindowInstance { get; private set; }

        /// <summary>The message box once it was made (null before).</summary>
        public static UIMsgBox msgBoxInstance { get; private set; }

        public UIMsgBox(string viewName, MsgBoxWindow window)
            : base(viewName, window)
        {
            WindowInstance = window;
            msgBoxInstance = this;
            window.Shown += () => HookPopupShowDelegate?.Invoke(window);
        }

        /// <summary>Anything the caller wants to keep with the box.</summary>
        public object data;

        /// <summary>Called with the window each time the box is shown.</summary>
        public Action<MsgBoxWindow> HookPopupShowDelegate;

        /// <summary>
        /// Sets the texts; a <paramref name="cancel"/> text, or <paramref name="specialType"/>
        /// "okCancel" or "okCancelClose", shows the cancel button ("okCancelClose" the close button too).
        /// </summary>
        public void SetContent(string title, string prompt, string ok, string cancel, string specialType)
        {
            GComponent pane = Window.contentPane;
            SetText(pane.GetChild("title"), title ?? string.Empty);
            SetText(pane.GetChild("prompt"), prompt ?? string.Empty);
            GObject okButton = pane.GetChild("okButton");
            GObject cancelButton = pane.GetChild("cancelButton");
            GObject closeButton = pane.GetChild("closeButton");
            SetText(okButton, string.IsNullOrEmpty(ok) ? "确定" : ok);
            SetText(cancelButton, string.IsNullOrEmpty(cancel) ? "取消" : cancel);
            if (cancelButton != null)
            {
                cancelButton.visible = !string.IsNullOrEmpty(cancel) || specialType == "okCancel" || specialType == "okCancelClose";
            }
            if (closeButton != null)
            {
                closeButton.visible = specialType == "okCancelClose";
            }
            Window.LinkButtonResult("okButton", (int)MsgBoxRes.OK);
            Window.LinkButtonResult("cancelButton", (int)MsgBoxRes.CANCEL);
            Window.LinkButtonResult("closeButton", (int)MsgBoxRes.CLOSE);
        }

        /// <summary>Shows the box modal; completes with the result of the button pressed.</summary>
        public FSTask<int> ShowModal()
        {
            Window.result = (int)MsgBoxRes.CLOSE;
            FSTask<int> hidden = Window.WaitForHide();
            Show(true);
            return hidden;
        }

        private static void SetText(GObject obj, string text)
        {
            if (obj != null)
            {
                obj.text = text;
            }
        }

        /// <summary>Makes the box's content when the package has no "MsgBox" layout with an "okButton".</summary>
        internal static GComponent MakeContent()
        {
            GComponent pane = new GComponent();
            pane.name = "MsgBox";
            pane.SetSize(600, 360);
            GTextField title = new GTextField();
            title.name = "title";
            pane.AddChild(title);
            GTextField prompt = new GTextField();
            prompt.name = "prompt";
            pane.AddChild(prompt);
            foreach (string name in new[] { "okButton", "cancelButton", "closeButton" })
            {
                GButton button = new GButton();
                button.name = name;
                pane.AddChild(button);
            }
            return pane;
        }
    }
}
