/*
 * Big-class pad variant of the drag video-show mediator; OnCreate sets m_parent to the view's root
 * child, then runs the base setup.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPad.Main")]
    public class LiveRoomVideoShowDragBigClassPadMediator : LiveRoomVideoShowDragMediator
    {
        public override string MediatorName => "LiveRoomVideoShowDragBigClassPadMediator";

        public override void OnCreate()
        {
            m_parent = ViewComponent.GetChild("root").asCom;
            base.OnCreate();
        }
    }
}
