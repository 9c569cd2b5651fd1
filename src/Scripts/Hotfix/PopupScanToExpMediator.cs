/*
 * Popup mediator that shows a QR code for the device whose uuId is the first registration
 * argument. OnRegister records a show-tracking event, stores the uuId, sets the state to "loading"
 * and subscribes an empty per-frame handler. A QR-URL result notification for a matching uuId
 * either shows the QR code after a delay or shows an error box and hides the window. A close
 * notification hides the window. Exceptions raised while reading a result show a generic error and
 * also hide the window.
 */
using System;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
// ReSharper disable PossibleNullReferenceException

namespace Scripts.Hotfix
{
    [View("PopupScanToExp.FaceRollIn", 0)]
    public class PopupScanToExpMediator : VeryMediator
    {
        private GLoader _qrCode;
        private Controller _stateCtrl;
        private string _uuId;

        public override string MediatorName { get { return "PopupScanToExpMediator"; } }
        /// <summary>
        /// This is null when the view component is not a PopupWindow.
        /// </summary>
        protected PopupWindow Window { get { return ViewComponent as PopupWindow; } }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            
            this.Window.LinkButtonResult("btnClose", -1);
            var rootView = this.Window.contentPane;
            _stateCtrl = rootView.GetController("state");
            _qrCode = rootView.GetChild("code").asLoader;
        }
        public override void OnRegister(object[] args)
        {
            var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            proxy?.LearningProxy?.TrackHardwareAiDogQrcodeShow();
            
            HotLog.LogTrack(MediatorName, "OnRegister");
            AppModule.onUpdate += this.OnUpdate;
            // The stored id filters result notifications so that only those for this device are
            // handled.
            _uuId = args[0].ToString();
            _stateCtrl.SetSelectedPage("loading");
        }

        /// <summary>
        /// Because this is async void and not awaited, an exception raised after the delay does not
        /// reach the try/catch in HandleExpWorkQrUrlResult.
        /// </summary>
        private async void FillQrCode(string qrUrl)
        {
            //因为页面出来无数据，助教那边说等1.5秒，生成体验作品url接口都还没有跑通，跳转也会需要时间
            await FSTask.Delay(1500);
            Debug.Log(MediatorName+" FillQrCode url:"+qrUrl);
            var tex = QRCodeTool.QRCode.Encode(qrUrl, 360);
            // The encoded texture is wrapped in an NTexture for the loader. Switching to "success"
            // reveals it in place of the loading state.
            _qrCode.texture = new NTexture(tex);
            _stateCtrl.SetSelectedPage("success");
        }
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            
            // This undoes the subscription made in OnRegister.
            AppModule.onUpdate -= this.OnUpdate;
        }

        private void OnUpdate()
        {
        }

        /// <summary>
        /// These are the only two notifications HandleNotification acts on.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_DOG_EXP_WORK_QR_URL_RESULT",
            "EVT_DOG_EXP_WORK_CLOSE",
        };

         public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", this.MediatorName);

            switch (notification.Name)
            {
                case "EVT_DOG_EXP_WORK_QR_URL_RESULT":
                                this.HandleExpWorkQrUrlResult(notification.Body as JsonData);
                                break;
                case "EVT_DOG_EXP_WORK_CLOSE":
                                this.Window.Hide();
                                break;
            }
        }
        private void HandleExpWorkQrUrlResult(JsonData jsonData)
        {
            try
            {
                // Any exception thrown while reading these fields goes to the catch below.
                string uuId = (string)jsonData["uuId"];
                int errorCode = jsonData.ReadInt("errorCode");
                string errorMsg = jsonData.ReadString("errorMsg");
                // This default button label is kept unless the result carries "errorBtn".
                string errorBtn = "确定";
                if (jsonData.ContainsKey("errorBtn"))
                {
                    errorBtn = jsonData.ReadString("errorBtn", errorBtn);
                }
                //不是用户想要当前设备查看的二维码，直接抛弃
                if (uuId != _uuId)
                {
                    return;
                }
                if (errorCode != 0)
                {
                    // Codes above 5000 show errorMsg alone. Other codes, including negative ones,
                    // show the code and the message together. For example, 6001 shows only the
                    // message, while 404 shows the code then the message. Both paths then hide the
                    // window.
                    if (errorCode > 5000)
                    {
                        UIUtil.MsgBox("MsgBoxStyle3.Common", "报错信息", errorMsg, errorBtn, "取消");
                    }
                    else
                    {
                        Debug.LogFormat("tester--- qr url has error {0}, {1}", errorCode, errorMsg);
                        UIUtil.MsgBox("MsgBoxStyle3.Common", "错误", string.Format("错误码:{0},{1}", errorCode, errorMsg), errorBtn, "取消");
                    }

                    this.Window.Hide();
                    return;
                }
                else
                {
                    // Only errorCode 0 reaches here. The QR code is filled in asynchronously while
                    // the state stays "loading".
                    string qrUrl = jsonData.ReadString("qrUrl");
                    FillQrCode(qrUrl);
                }
                
            }
            catch (Exception e)
            {
                Debug.LogError("HandleExpWorkQrUrlResult exception: " + e);
                UIUtil.MsgBox("MsgBoxStyle3.Common", "错误", "出错啦，请重试", "确定", "取消");
                this.Window.Hide();
            }
            
        }
    }
}
