/*
 * Binds the drag video-show mediator unchanged to the small-class pad main view, with its own
 * mediator name.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Common;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveRoomSmallClassPad.Main")]
    public class LiveRoomVideoShowDragPadMediator : LiveRoomVideoShowDragMediator
    {
        public override string MediatorName => "LiveRoomVideoShowDragPadMediator";
    }
}
