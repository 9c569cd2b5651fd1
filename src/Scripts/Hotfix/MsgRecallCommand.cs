/*
 * Handles a recalled instant message. It finds the first message in IMHelper's list whose id
 * matches the long body, flags it as recalled and sends the recall through AppProxy. It then
 * updates the unread count, stops voice playback or announces an image recall as needed, and asks
 * views to refresh and remove its bubbles. Any exception is logged, including a body that is not a
 * boxed long.
 */
using PureMVC.Interfaces;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static VeryFS.Framework.Runtime.UIModule;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 收到通知撤回消息
    /// </summary>
    public class MsgRecallCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            try
            {
                long msgId = (long)notification.Body;

                var msgs = IMHelper.Instance.MessagesData;
                for (int i = 0; i < msgs.Count; i++)
                {
                    // Ids are stored as strings, so the long is compared through ToString; only
                    // the first match is handled because of the break.
                    if (msgs[i].msgId == msgId.ToString())
                    {
                        msgs[i].recallStatus = 1;
                        // The recall is awaited before the unread and view updates, so a failing
                        // send skips those updates while the recallStatus set above remains.
                        await appProxy.SendRecallMessage(msgId);
                        // An unread recalled message lowers the unread count by one and is marked
                        // read both locally and through SetMsgReadStatus.
                        if (msgs[i].readStatus == 0)//当前消息未读状态
                        {
                            appProxy.UnreadMessageCount--;
                            msgs[i].readStatus = 1;
                            appProxy.SetMsgReadStatus(new string[] { msgs[i].msgId }, null, null, MsgReadStatus.READED);
                        }
                        if (msgs[i].messageType == IMMessage.MessageType.Voice)//撤回的是音频消息----则结束此次播放
                        {
                            appProxy.SendNotification(IMAppProxy.EVT_IM_MESSAGE_STOP_AUDIO_BY_MSGID, msgs[i].msgId);
                        }
                        
                        if (msgs[i].messageType == IMMessage.MessageType.Image) //撤回的是图片消息
                        {
                            appProxy.SendNotification(IMAppProxy.EVT_IM_MESSAGE_IMAGE_RECALL, msgs[i].msgId);
                        }
                        appProxy.SendNotification(IMAppProxy.EVT_IM_MESSAGE_UPDATE);
                        appProxy.SendNotification(IMAppProxy.EVT_IM_MESSAGE_REMOVE_BUBBLES, msgs[i]);
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("MsgRecallCommand exception : {0}", e.ToString());
            }
        }
    }
}
