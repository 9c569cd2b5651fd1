/*
 * Big-class PC variant of the drag video-show mediator; its OnCreate points m_parent at the view's
 * root child before the base setup runs.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPC.Main")]
    public class LiveRoomVideoShowDragBigClassPCMediator : LiveRoomVideoShowDragMediator
    {
        public override string MediatorName => "LiveRoomVideoShowDragBigClassPCMediator";

        public override void OnCreate()
        {
            m_parent = ViewComponent.GetChild("root").asCom;

            base.OnCreate();
        }
    }
}
