/*
 * Drives a question view whose content runs in an H5 page beside native mobile views: construction
 * sends the cached HTTP headers as JSON to the native header and turns off native IM, chat
 * messages are forwarded to the native chat view, and removal hides those native views before the
 * base teardown.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Player;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class H5QuestionClassViewController : QuestionClassViewController
    {
        public const string TAG = "[H5QuestionClassViewController]";

        public GComponent Root => ViewComponent;

        public H5QuestionClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            NativeViewController.Instance.SetCommonHeaderToMobile(GetHeaderJson());
            IMHelper.Instance.UseNativeIM = false;
        }
        
        
        
        public void SetH5Ready()
        {
            // The native chat view is shown only when IM is enabled for this view and the app is
            // not in a live course.
            if (_showIM && !VeryFS.Framework.App.AppModule.IsInLiveCourse)
            {
                NativeViewController.Instance.SetChatViewVisible(true);
            }
        }
        

        public override void OnRemove()
        {
            NativeViewController.Instance.HideAllNativeView();
            NativeViewController.Instance.CloseIMView();
            base.OnRemove();
        }

        private float GetBtnIM_X()
        {
            float advancePosDelta = 0;

            // With advancePosDelta at 0 this returns Screen.width, for example 1080 on a screen
            // 1080 pixels wide.
            return Screen.width - 100 * advancePosDelta;
        }

        private async void OnGetIDECode ()
        {
            if (_appProxy is not null)
            {
                string code = await _appProxy.GetIDECode();

                // The code is UTF-8 encoded, then Base64 encoded before it goes to native, so "ab"
                // is sent as "YWI=".
                NativeViewController.Instance.NotifyCurrentCode(System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(code)));
            }
        }

        protected override async VeryFS.Utilities.Async.FSTask InitIMEntry()
        {
            await base.InitIMEntry();
        }
        
        protected override void OnMsgArrived(string msg)
        {
            Debug.Log($"[H5QuestionClassViewController] OnMsgArrived {msg}");
            NativeViewController.Instance.ChatViewReceiveMsg(msg);
        }
        
        /// <summary>
        /// 获取Header字典
        /// </summary>
        /// <returns></returns>
        private string GetHeaderJson()
        {
            var headerDic = VeryFS.Framework.App.HttpRequest.Instance.GetCachedHeader();
            return JsonMapper.ToJson(headerDic);
        }
    }
}
