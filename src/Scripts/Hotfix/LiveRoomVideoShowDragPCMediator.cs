/*
 * Binds the drag video-show mediator unchanged to the small-class PC main view, with its own
 * mediator name.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomSmallClass.Main")]
    public class LiveRoomVideoShowDragPCMediator : LiveRoomVideoShowDragMediator
    {
        public override string MediatorName => "LiveRoomVideoShowDragPCMediator";
    }
}
