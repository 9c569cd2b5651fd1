/*
 * Pad version of the big-class live room. It adds a move toggle that plays the root transition
 * forward or in reverse and switches the "move" controller. The toggle also lets the teacher tile
 * be dragged inside the dragZoom area and shows the emoji group only in moved mode. Each switch
 * sends three video update notifications. On register, a 2-second timer moves into the moved state
 * if it is not already there, and removal resets the controller to 0.
 */
using System.IO;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FairyGUI;
using Common;
using Hetu;
using UnityEngine;
using Scripts.Application;
using Hetu.IDE;
using System.Runtime.CompilerServices;
using VeryFS.Utilities.Log;
using static Scripts.Hotfix.LiveCourse;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPad.Main")]
    public class LiveRoomBigClassMediatorPadMediator : LiveRoomBigClassMediator
    {
        public override string MediatorName => "LiveRoomBigClassMediatorPadMediator";
        GButton m_btn_move;
        Transition m_anim_move;
        Controller m_ctrl_move;

        GGroup emojiNodes;

        public override void OnCreate()
        {
            var root = ViewComponent.GetChild("root").asCom;

            m_anim_move = root.GetTransition("t0");
            m_ctrl_move = root.GetController("move");
            m_btn_move = root.GetChild("btnMove").asButton;
            emojiNodes = root.GetChild("emojiNode").asGroup;
            // The selected state picks the direction: selected plays forward into index 1, and
            // cleared plays in reverse back to index 0.
            m_btn_move.onClick.Add(() =>
            {
                if (m_btn_move.selected)
                {
                    m_anim_move.Play();
                    m_ctrl_move.selectedIndex = 1;
                }
                else
                {
                    m_anim_move.PlayReverse();
                    m_ctrl_move.selectedIndex = 0;
                }
                UpdateEmojiNodesVisible();
                root.GetChild("teacher").asCom.draggable = m_btn_move.selected;
                VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE);
                VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE);
                VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE);
            });

            base.OnCreate();
        }

        /// <summary>
        /// Emojis show only in moved mode (index 1), and only when the class is not a recording and
        /// no quiz is running.
        /// </summary>
        private void UpdateEmojiNodesVisible()
        {
            if (m_ctrl_move.selectedIndex == 1)
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // 回放看不到
                if (!appProxy.CurLiveClassInfo.IsRecord && !appProxy.isInQuizStatus)
                {
                    emojiNodes.visible = true;
                    return;
                }
            }
            emojiNodes.visible = false;
        }

        public override void OnRegister(object[] args)
        {
            var root = ViewComponent.GetChild("root").asCom;
            var teacher = root.GetChild("teacher").asCom;
            var dragZoom = root.GetChild("dragZoom");
            // Drag bounds are copied from the dragZoom placeholder's rectangle.
            teacher.dragBounds = new Rect(dragZoom.x, dragZoom.y, dragZoom.width, dragZoom.height);
            if (m_ctrl_move.selectedIndex == 0)
            {
                // After 2000 ms, repeats the toggle's selected branch and sets the button as
                // selected so it matches.
                VeryFS.Utilities.Async.FSTimer.Create(2000, (bool repeat) =>
                {
                    m_btn_move.selected = true;
                    m_anim_move.Play();
                    m_ctrl_move.selectedIndex = 1;
                    UpdateEmojiNodesVisible();
                    root.GetChild("teacher").asCom.draggable = true;
                    VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MASK_UPDATE);
                    VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MP4_UPDATE);
                    VeryFacade.Instance.SendNotification(NotEvents.EVENT_LIVE_ROOM_VIDEO_MULTI_ACTIVE_UPDATE);
                });
            }
            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            // Reset to 0 so the next OnRegister starts the auto-move timer again.
            m_ctrl_move.selectedIndex = 0;
            base.OnRemove();
        }
    }
}
