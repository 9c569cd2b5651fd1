/*
 * Debug panel built from the Morton package's TestView component and added to a given parent; each
 * named button that exists triggers one test action. The actions inject a fake teacher text
 * message through IMHelper and the message-arrived notification, play a walkie-talkie clip, show
 * the microphone-connect mediator, or clear fired rule records. Dispose destroys the view.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using System;

namespace Scripts.Hotfix
{
    public class TestViewController
    {
        private readonly GComponent _view;

        public GComponent View => _view;

        public TestViewController(GComponent parent)
        {
            GComponent view = UIPackage.CreateObject("Morton", "TestView").asCom;
            parent.AddChild(view);
            _view = view;

            InitBtn(view, "btnTestStrongMsg", OnClickTestStrongMsg);
            InitBtn(view, "btnTestNormalMsg", OnClickTestNormalMsg);
            InitBtn(view, "btnTestWalkieTalkie", OnClickTestWalkieTalkie);
            InitBtn(view, "btnTestLinkSuccess", OnClickTestLinkSuccess);
            InitBtn(view, "btnClearStrategy", OnClickClearStrategy);
        }

        public void Dispose()
        {
            _view.Dispose();
        }

        private static void InitBtn(GComponent view, string name, Action callback)
        {
            // Missing or non-button children are skipped, so the layout may leave out any test
            // button.
            var btn = view.GetChild(name)?.asButton;
            if (btn != null)
                btn.onClick.Add(() => { callback?.Invoke(); });
        }

        private void SendTestMsg(string content, int remindType)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Builds a text message from the teacher, not from me, with a fresh id and the current
            // Unix time in seconds.
            var msg = new IMMessage
            {
                messageType = IMMessage.MessageType.Text,
                msgId = Guid.NewGuid().ToString(),
                msgBody = new TextMsgBody(content),
                remindType = remindType,
                sender = "teacher:" + appProxy._classInfo.teacherId,
                fromMe = false,
                msgTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            // Stores the message, bumps the unread count, then broadcasts the arrival so listeners
            // react as they would to a real message.
            IMHelper.Instance.AddMsg(new[] { msg }, false);
            appProxy.UnreadMessageCount++;
            VeryFacade.Instance.SendNotification("EVT_IM_MESSAGE_ARRIVED", msg);
            Debug.LogFormat("[TestViewController] Sent test msg remindType={0} id={1}", remindType, msg.msgId);
        }

        private void OnClickTestStrongMsg()
        {
            SendTestMsg("这是一条测试强提醒消息", 1);
        }

        private void OnClickTestNormalMsg()
        {
            SendTestMsg("这是一条测试普通消息", -1);
        }

        private void OnClickTestWalkieTalkie()
        {
            // Each step is null-conditional, so nothing plays if the class instance or manager is
            // absent.
            var walkieTalkie = IMHelper.Instance?.OnlineClassInstance?.WalkieTalkieManager;
            if (walkieTalkie != null)
            {
                walkieTalkie.Play("https://media.example/test/walkie-talkie.wav");
            }
        }

        private void OnClickTestLinkSuccess()
        {
            const string mediator = "ConnectMicphone.Morton";
            var view = VeryFacade.Instance.GetView(mediator);
            // The mediator is shown when it has no view yet, or when its view's component has no
            // parent.
            if (view == null)
            {
                VeryFacade.Instance.ShowMediators(mediator);
            }
            else
            {
                if (view != null && view.Object.Component.parent == null)
                    VeryFacade.Instance.ShowMediators(mediator);
            }

        }

        private void OnClickClearStrategy()
        {
            var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
            // Null-conditional: nothing happens if the rule proxy is not registered.
            ruleProxy?.DebugClearFiredRecords();
        }
    }
}
