using FairyGUI;
using PureMVC.Interfaces;
using System;
using System.Text;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;

namespace Scripts.Hotfix
{
    public class CppCodeClassViewController : ClassViewController
    {

        private bool _mobileIMInited = false;
        private bool _mobileIMIniting = false;
        /// <summary>
        /// Pushes the cached HTTP request headers, serialized to JSON by GetHeaderJson, to the
        /// native layer's common header as soon as the controller is constructed.
        /// </summary>
        public CppCodeClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            Debug.Log("[IMDebug] CppCodeClassViewController ctor: PC, UseNativeIM=false");
            NativeViewController.Instance.SetCommonHeaderToMobile(GetHeaderJson());
            Debug.Log("[IMDebug] CppCodeClassViewController ctor done");
        }


        string GetHeaderJson()
        {
            var headers = HttpRequest.Instance.GetCachedHeader();
            return JsonMapper.ToJson(headers);
        }

        protected override void OnMsgArrived(string msg)
        {
            Debug.Log($"[IMDebug] CppCodeClassViewController OnMsgArrived: {msg}");
            // Passes the raw message string to the native chat view unchanged.
            NativeViewController.Instance.ChatViewReceiveMsg(msg);
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
        }


        protected override async FSTask OnIDEReady()
        {
            await base.OnIDEReady();

        }

        protected override async FSTask InitIMEntry()
        {
            await base.InitIMEntry();

        }

        protected override void HandleAudioPlayToInterruptMedia()
        {
            NativeViewController.Instance.InterruptMedia();
        }

        protected override async void OnClickBtnIM()
        {
            base.OnClickBtnIM();
        }

        protected override void ReadPromptByNativeView(string id)
        {
            _promptTipsView.MobileReadPrompt(id);
        }

        protected override void NativeViewTrackEvent(string name, string msg)
        {
            // msg must be JSON text describing an object, because the class id is then written
            // under context_class_id, replacing any value already under that key, before the event
            // is tracked.
            var jsonData = LitJson.JsonMapper.ToObject(msg);
            jsonData["context_class_id"] = IMHelper.Instance.ClassId;
            _appProxy.TrackSensorsEvent(name, jsonData);
        }

        public override void OnRemove()
        {
            // Base teardown runs first; then the native views are hidden and the chat view is
            // destroyed.
            base.OnRemove();
            NativeViewController.Instance.HideAllNativeView();
            NativeViewController.Instance.DestroyChatView();
        }

        Vector2 GetBtnIMPosition()
        {
            // The button is moved to its recorded original position only to measure its global
            // coordinates, then put back, so its visible placement is left as it was.
            var originalPos = this._btnIm.position;
            this._btnIm.position = _imEntryOriginalPos;
            var orgGlobalPos = this._btnIm.LocalToGlobal(Vector2.zero);
            this._btnIm.position = originalPos;
            // With adaption at 0, x is the full screen width: a 1080-pixel-wide screen gives 1080
            // - 100 * 0 = 1080, and y is the measured global y.
            var adaption = 0f;
            return new Vector2(Screen.width - 100 * adaption, orgGlobalPos.y);
        }

        async void OnGetIDECode()
        {
            // Nothing is sent when no app proxy is set.
            if (_appProxy != null)
            {
                var funcJS = await _appProxy.GetIDECode();
                // The code text is UTF-8 encoded and then Base64 encoded before it reaches the
                // native layer; for example, "ab" becomes "YWI=".
                var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(funcJS));
                NativeViewController.Instance.NotifyCurrentCode(base64);
            }
        }

        async FSTask InitMobileIM()
        {
            // Logs its entry and returns.
            Debug.Log("[IMDebug] InitMobileIM enter");
        }
    }
}
