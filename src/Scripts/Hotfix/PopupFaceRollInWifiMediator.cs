/*
 * Consent-only popup with no camera. It shows the protocol text and checkbox, keeps the "check"
 * controller on index 1 when consent is ticked and 0 when not, and closes with a result of 1 once
 * consent is given. Link clicks, from the text or from EVENT_LINKCLICK, open the protocol in a web
 * view popup.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    [View("PopupFaceRollIn_Wifi.FaceRollIn")]
    public class PopupFaceRollInWifiMediator : VeryMediator
    {
        /// <summary>
        /// Only link clicks are handled; this view does not listen for upload results.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_LINKCLICK"
        };

        public override string MediatorName => nameof(PopupFaceRollInWifiMediator);

        protected PopupWindow Window => ViewComponent as PopupWindow;

        protected GComponent _tipPanel;
        private Controller _noCameraCtrl;
        protected GRichTextField _protolTextField;

        protected GButton _protocolCheckBox;

        private int _cameraCount = -1;
        private float _cameraStartDuration = 0f;
        
        /// <summary>
        /// Inserted into the consent prompt built by CheckProtocolChecked.
        /// </summary>
        protected string ProtocolUrl = "https://img.example/protocol/gd/face-data-auth-ai.html";

        /// <summary>
        /// Binds the tip panel. The "check" controller held in _noCameraCtrl tracks the consent
        /// state, not camera presence.
        /// </summary>
        protected virtual void TipPanelOnCreate()
        {
            _tipPanel = Window.contentPane.GetChild("tip").asCom;
            _tipPanel.GetChild("btnStart")?.asButton.onClick.Add(OnClickBtnStart);
            // Every later index update maps ticked to 1 and unticked to 0.
            _noCameraCtrl = _tipPanel.GetController("check");
            _protolTextField = _tipPanel.GetChild("protocol").asRichTextField;
            var htmlParseOption = _protolTextField.richTextField.htmlParseOptions;
            htmlParseOption.linkUnderline = false;
            _protolTextField.onClickLink.Add(OnClickProtocolLink);
                
            _protocolCheckBox = _tipPanel.GetChild("protocolCheckBox").asButton;
            _protocolCheckBox.onClick.Add(OnClickProtocolCheckBox);
        }
        
        /// <summary>
        /// Window lookups in TipPanelOnCreate need the popup, so this runs at create time, before
        /// any registration.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.bringToFontOnClick = false;
            Window.LinkButtonResult("btnClose");

            TipPanelOnCreate();
        }
        
        /// <summary>
        /// Each showing starts unticked, with the controller reset to index 0 to match.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _protocolCheckBox.selected = false;
            _noCameraCtrl.SetSelectedIndex(_protocolCheckBox.selected ? 1 : 0);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
        }
        
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {            
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
                        
            switch (notification.Name)
            {
                case "EVENT_LINKCLICK":
                    OnClickProtocolLink((EventContext)notification.Body);
                    break;
            }
        }

        /// <summary>
        /// The URL comes from the click's EventContext.data and is passed to the web view in a
        /// JsonData under "url".
        /// </summary>
        private void OnClickProtocolLink(EventContext context)
        {
            var url = (string)context.data;
            JsonData jd = new JsonData();
            jd["url"] = url;
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { jd }, false);
        }

        /// <summary>
        /// On consent, sets result 1 before hiding so whoever opened the popup can tell acceptance
        /// from a close through btnClose.
        /// </summary>
        private async void OnClickBtnStart()
        {
            var isChecked = await CheckProtocolChecked();
            if (!isChecked)
                return;
            
            Window.result = 1;
            Window.Hide();
        }
        
        /// <summary>
        /// Mirrors the checkbox's current state onto the "check" controller.
        /// </summary>
        private void OnClickProtocolCheckBox()
        {
            _noCameraCtrl.SetSelectedIndex(_protocolCheckBox.selected ? 1 : 0);
        }

        /// <summary>
        /// Returns true at once when consent is already ticked. Otherwise it shows an OK/Cancel
        /// prompt and, on result 1, ticks the box and updates the controller.
        /// </summary>
        protected async FSTask<bool> CheckProtocolChecked()
        {
            if (!_protocolCheckBox.selected)
            {
                string str_tips = $"请先阅读并同意<a href=\"{ProtocolUrl}\" text-decoration: none>《人脸信息授权处理协议》</a>";
                GTextField tf = null;
                int oldSize = 0;
                var ret = await UIUtil.MsgBox("MsgBoxStyle6.Common", "", str_tips,
                    "同意协议", "取消", MsgBoxType.OKCancel,box =>
                    {
                        // Sets the prompt text to size 24 and saves the old size, which is written
                        // back after the box closes.
                        tf = box.promptTextField;
                        var textFormat = tf.textFormat;
                        oldSize = textFormat.size;
                        textFormat.size = 24;
                        tf.textFormat = textFormat;
                    });

                
                if (tf != null)
                {
                    tf.textFormat.size = oldSize;
                }
                
                if (ret == 1)
                {
                    _protocolCheckBox.selected = true;
                    _noCameraCtrl.SetSelectedIndex(_protocolCheckBox.selected ? 1 : 0);
                }

                return ret == 1;
            }

            return true;
        }
    }
}
