/*
 * Shows a single-button message box: OnCreate binds BtnOk to the OK result, and OnRegister
 * announces the popup and then fills the title, prompt and button label from optional arguments.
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

    [View("PopupHardwareMsgBoxWidth.Hardware", 0)]
    public class PopupHardwareMsgBoxWidthMediator : VeryMediator
    {
        private GTextField _title;
        private GTextField _prompt;
        private GButton _okBtn;

        public override string MediatorName { get => "PopupHardwareMsgBoxWidth"; }

        private PopupWindow Window { get => ViewComponent as PopupWindow; }

        public override void OnCreate()
        {
            var _mainUI = Window.contentPane;
            Window.LinkButtonResult("BtnOk", (int)MsgBoxRes.OK);

            _title = _mainUI.GetChild("title").asTextField;
            _prompt = _mainUI.GetChild("prompt").asTextField;
            _okBtn = _mainUI.GetChild("BtnOk").asButton;

        }

        /// <summary>
        /// Same argument order as the other message boxes, without a cancel label; arguments beyond
        /// the third are ignored. A null argument throws on ToString, and the exception is logged,
        /// stopping the remaining assignments.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareMsgBoxWidth.Hardware");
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
