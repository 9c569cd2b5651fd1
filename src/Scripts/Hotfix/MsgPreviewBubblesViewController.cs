/*
 * Shows up to three recent incoming messages as preview bubbles while the IM popup is not visible.
 * On every change the messages in _msgViewList are redrawn from scratch: each bubble view is
 * disposed, its GObject is returned to a GObjectPool, and the newest three are drawn again. Each
 * bubble gets a view class chosen by message type, is added at the bottom, and pushes earlier
 * bubbles up by its height. HandleNotification dispatches the four names from
 * ListNotificationInterests: a message arriving, the IM popup opening, audio stopping and a bubble
 * removal.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix {
    public class MsgPreviewBubblesViewController {
        private const string TAG = "MsgPreviewBubblesViewController";
        private static readonly string[] notificationInterests = new[] {
            "EVT_IM_MESSAGE_ARRIVED",
            "EVT_IM_POPUPVIEW_OPEN",
            "EVT_AUDIO_STOPPED",
            "EVT_IM_MESSAGE_REMOVE_BUBBLES"
        };

        /// <summary>
        /// Views currently on screen, oldest first, kept to at most three.
        /// </summary>
        private Queue<ItemViewBase> _msgViewQueue = new Queue<ItemViewBase>();
        /// <summary>
        /// Messages to display; each refresh trims the list to the newest three.
        /// </summary>
        private List<IMMessage> _msgViewList = new List<IMMessage>();
        GComponent _bubblesRootCom;
        GObjectPool _pool;
        AudioPlayer _audioPlayer;

        public MsgPreviewBubblesViewController(GComponent bubbleRoot) {
            _bubblesRootCom = bubbleRoot;
            Init();
        }

        public void Init() {
            // Pooled objects are kept under the root container's transform.
            _pool = new GObjectPool(((DisplayObject)_bubblesRootCom.container).cachedTransform);
            if (IMMainView.emojiDic == null) IMMainView.InitEmojiDic();

            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            var learningUnit = appProxy.GetLearningUnit();
            // Bubbles are set up only for a formal course; otherwise Init stops here and
            // _audioPlayer stays null.
            if (learningUnit == null || !SubjectsDefine.IsFormalCourse(learningUnit.subjectId, learningUnit.categoryId)) return;

            _audioPlayer = IMHelper.Instance?.OnlineClassInstance?.AudioPlayer;

            List<IMMessage> _listData = IMHelper.Instance.MessagesData;

            int startIndex = 0;
            // Only the last three stored messages are examined; with 10 messages, that is indices
            // 7 to 9. Of those, only unread, incoming, current and unrecalled messages become
            // bubbles.
            if (_listData.Count > 3) startIndex = _listData.Count - 3;

            for (int i = startIndex; i < _listData.Count; i++) {
                IMMessage m = _listData[i];
                if (m.readStatus == (int)MsgReadStatus.UNREAD && !m.fromMe && !m.outOfDate && m.recallStatus != 1) {
                    HandleNewMsg(_listData[i]);
                }
            }
        }

        public void Dispose() {
            RemoveChildren();
            _msgViewList.Clear();
        }

        /// <summary>
        /// Only text, voice and image have bubble resources; other types return null, and
        /// SetBubbleData skips them.
        /// </summary>
        string GeBubbleResource(IMMessage.MessageType msgType) {
            switch (msgType) {
                case IMMessage.MessageType.Text:
                    return "ui://PCIM/Scratch2D/chatLeftText2";
                case IMMessage.MessageType.Voice:
                    return "ui://PCIM/Scratch2D/chatLeftVoice2";
                case IMMessage.MessageType.Image:
                    return "ui://PCIM/Scratch2D/chatLeftImage2";
                default:
                    return null;
            }
        }

        public GObject GetFromPool(string url) {
            if (string.IsNullOrEmpty(url))
                return null;

            // Pooled objects are made visible again because RemoveChildren hides them before
            // returning them.
            GObject obj = _pool.GetObject(url);
            if (obj != null)
                obj.visible = true;
            return obj;
        }

        void ReturnToPool(GObject obj) {
            _pool.ReturnObject(obj);
        }

        public static string[] ListNotificationInterests() {
            return notificationInterests;
        }

        public void HandleNotification(INotification notification) {
            HotLog.LogTrack(TAG, "HandleNotification " + notification.Name);
            switch (notification.Name) {
                case "EVT_IM_MESSAGE_ARRIVED":
                    HandleNewMsg((IMMessage)notification.Body);
                    break;
                case "EVT_IM_POPUPVIEW_OPEN":
                    HandleIMViewOpen();
                    break;
                case "EVT_AUDIO_STOPPED":
                    HandleAudioStopped((string)notification.Body);
                    break;
                case "EVT_IM_MESSAGE_REMOVE_BUBBLES":
                    RemoveNewMsg((IMMessage)notification.Body);
                    break;
            }
        }

        void RemoveChildren() {
            // Views are disposed first; then each child is hidden and returned to the pool before
            // all children are detached.
            foreach (var item in _msgViewQueue) {
                item.Dispose();
            }
            _msgViewQueue.Clear();

            GObject[] objArray = _bubblesRootCom.GetChildren();
            foreach (GObject obj in objArray) {
                obj.visible = false;
                ReturnToPool(obj);
            }
            _bubblesRootCom.RemoveChildren();
        }

        void HandleIMViewOpen() {
            RemoveChildren();
            _msgViewList.Clear();
        }

        void SetBubbleData(IMMessage message) {
            string resourcedUrl = GeBubbleResource(message.messageType);
            if (string.IsNullOrEmpty(resourcedUrl))
                return;

            GObject obj = GetFromPool(resourcedUrl);
            if (obj == null)
                return;

            ItemViewBase view = null;
            switch (message.messageType) {
                case IMMessage.MessageType.Text:
                    view = new TextItemView(obj.asCom, message);
                    break;
                case IMMessage.MessageType.Image:
                    view = new ImageItemView(obj.asCom, message);
                    break;
                case IMMessage.MessageType.Voice:
                    view = new AudioItemView(obj.asCom, message, _audioPlayer);
                    break;
            }

            obj.visible = true;

            if (view != null) {
                _msgViewQueue.Enqueue(view);
                view.Render();

                // 刷新上面的气泡 y坐标
                GObject[] objArray = _bubblesRootCom.GetChildren();
                float curItemHeight = obj.height;
                foreach (GObject gObj in objArray) {
                    gObj.y -= curItemHeight;
                }

                // 显示出来 
                _bubblesRootCom.AddChildAt(obj, objArray.Length);
                obj.SetPivot(1, 1);
                obj.pivotAsAnchor = true;
                obj.position = Vector3.zero;

                // 如果>3 移除最早的气泡 
                if (_msgViewQueue.Count > 3) {
                    view = _msgViewQueue.Dequeue();
                    view.Dispose();
                    obj = _bubblesRootCom.RemoveChildAt(0);
                    if (obj != null) ReturnToPool(obj);
                }
            }
        }

        /// <summary>
        /// 刷新消息气泡
        /// </summary>
        void RefreshMsgBubbles() {
            // Nothing is drawn while the IM popup is visible.
            if (PopupIMMediator.IsVisible) return;
            //从头到尾遍历 size - 3 为起始下标位
            RemoveChildren();
            // Keeps only the last three entries, walking backwards so that removals don't shift
            // indices not yet visited; with 5 entries, indices 1 and 0 are removed.
            if (_msgViewList.Count > 3) {
                int lastIndex = _msgViewList.Count;
                for (int i = lastIndex - 1; i >= 0; i--) {
                    if (i < lastIndex - 3) {
                        _msgViewList.RemoveAt(i);
                    }
                }
            }

            // RemoveChildren has emptied the root, so the remaining messages are redrawn in order,
            // with the oldest ending up on top.
            for (int i = 0; i < _msgViewList.Count; i++) {
                var item = _msgViewList[i];
                SetBubbleData(item);
            }
        }

        void RemoveNewMsg(IMMessage message) {
            if (PopupIMMediator.IsVisible) return;
            // Only the last entry with a matching id is removed; if it is a voice bubble, its
            // audio is stopped before the refresh.
            for (int i = _msgViewList.Count - 1; i >= 0; i--) {
                var item = _msgViewList[i];
                if (item.msgId == message.msgId) {
                    _msgViewList.RemoveAt(i);
                    foreach (var msgItem in _msgViewQueue) {
                        if (msgItem.Msg.messageType == IMMessage.MessageType.Voice && msgItem.Msg.msgId == message.msgId) {
                            (msgItem as AudioItemView).StopAudio();
                            break;
                        }
                    }
                    break;
                }
            }
            RefreshMsgBubbles();
        }

        void HandleNewMsg(IMMessage message) {
            // Messages that arrive while the popup is open are not stored, so they never become
            // bubbles later.
            if (PopupIMMediator.IsVisible) return;
            _msgViewList.Add(message);
            RefreshMsgBubbles();
        }

        void HandleAudioStopped(string audioUrl) {
            // Stops the first voice view in the queue; the audioUrl argument plays no part in the
            // match.
            foreach (var item in _msgViewQueue) {
                if (item.Msg.messageType == IMMessage.MessageType.Voice) {
                    (item as AudioItemView).Stop();
                    break;
                }
            }
        }
    }
}
