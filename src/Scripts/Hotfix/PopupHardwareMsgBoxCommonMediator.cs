/*
 * Shows a message box with OK and close buttons whose title, prompt and OK label can be overridden
 * at registration. OnCreate binds the two buttons to MsgBoxRes results through the window and
 * caches the text fields. OnRegister announces the popup and fills in whichever arguments were
 * passed.
 */
namespace Scripts.Hotfix
{
    using FairyGUI;
    using PureMVC.Interfaces;
    using System;
    using UnityEngine;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities.Async;

    [View("PopupHardwareMsgBoxCommon.Hardware", 0)]
    public class PopupHardwareMsgBoxCommonMediator : VeryMediator
    {
        private GTextField _title;
        private GTextField _prompt;
        private GButton _okBtn;
        private GButton _closeBtn;

        public override string MediatorName { get => "PopupHardwareMsgBoxCommonMediator"; }

        private PopupWindow Window { get => ViewComponent as PopupWindow; }

        public override void OnCreate()
        {
            var _mainUI = Window.contentPane;
            Window.LinkButtonResult("BtnOk", (int)MsgBoxRes.OK);
            Window.LinkButtonResult("CloseBtn", (int)MsgBoxRes.CLOSE);

            _title = _mainUI.GetChild("title").asTextField;
            _prompt = _mainUI.GetChild("prompt").asTextField;
            _okBtn = _mainUI.GetChild("BtnOk").asButton;
            _closeBtn = _mainUI.GetChild("CloseBtn").asButton;

        }

        /// <summary>
        /// The arguments are positional and optional: title, then prompt, then OK label, and any
        /// field not covered keeps the package's text. A null argument throws on ToString; the
        /// exception is caught and logged, leaving that field and the later ones unchanged.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareMsgBoxCommon.Hardware");
            try
            {
                if (args.Length > 0)
                {
                    _title.text = args[0].ToString();
                }
                if (args.Length > 1)
                {
                    _prompt.text = args[1].ToString();
                }
                if (args.Length > 2)
                {
                    _okBtn.text = args[2].ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
