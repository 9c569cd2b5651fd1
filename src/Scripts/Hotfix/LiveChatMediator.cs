/*
 * Connects the live room's main view to a LiveChatModule built from the view's "chat" child
 * component. The module's Register and UnRegister calls are tied to this mediator's register and
 * remove lifecycle. Five chat and room notifications are mapped onto module calls, and none of
 * this class's code keeps any chat state of its own.
 */
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using PureMVC.Interfaces;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    [View("LiveRoom.Main", 0)]
    public class LiveChatMediator:VeryMediator
    {
        public override string MediatorName => "LiveChatMediator";
        
        private LiveChatModule _chatModule;
        
        public override void OnCreate()
        {
            // _chatModule is only assigned here, so OnRegister and OnRemove rely on OnCreate
            // having run first.
            var moduleChat = ViewComponent.GetChild("chat").asCom;
            _chatModule = new LiveChatModule(moduleChat);
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);
            _chatModule.Register();
        }
        
        public override void OnRemove()
        {
            _chatModule.UnRegister();
            base.OnRemove();
        }
        
        /// <summary>
        /// HandleNotification compares names by exact string, so each entry here must be spelled
        /// exactly as in its branch.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
        {
            "EVENT_LIVE_ROOM_UPDATE_CHATUSERS",
            "EVENT_LIVE_ROOM_UPDATE_CHATLIST",
            "EVENT_LIVE_ROOM_UPDATE_CHATSILENCE",
            "EVENT_LIVE_ROOT_CHAT_BANNED",
            "EVENT_LIVE_ROOM_LEAVE"
        };
        
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        
        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EVENT_LIVE_ROOM_UPDATE_CHATUSERS")
            {
                // The body must be a ChatUser array, or the cast throws.
                _chatModule.UpdateChatUser((ChatUser[]) notification.Body);
            }
            else if (notification.Name == "EVENT_LIVE_ROOM_UPDATE_CHATLIST")
            {
                // The body is ignored; the text chat data is read again from LivePlayerManager.
                _chatModule.RefreshChatList(false, LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.Text));
            }
            else if (notification.Name == "EVENT_LIVE_ROOM_UPDATE_CHATSILENCE")
            {
                // Unboxing cast: the body must be a boxed bool.
                _chatModule.SetSilence((bool) notification.Body);
            }
            else if (notification.Name == "EVENT_LIVE_ROOT_CHAT_BANNED")
            {
                _chatModule.SetChatBanned(true);
            }
            else if (notification.Name == "EVENT_LIVE_ROOM_LEAVE")
            {
                _chatModule.LiveEnd = true;
            }
        }
    }
}
