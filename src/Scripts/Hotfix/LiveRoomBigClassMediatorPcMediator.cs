/*
 * PC version of the big-class live room. It only supplies its own view binding and mediator name,
 * and every lifecycle override calls straight through to LiveRoomBigClassMediator.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;
using DG.Tweening;
using VeryFS.Utilities.Log;
using Scripts.Application;
using Common;
using Hetu.IDE;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using Hetu;
using static Scripts.Hotfix.LiveCourse;

namespace Scripts.Hotfix
{
    [View("LiveRoomBigClassPC.Main")]
    public class LiveRoomBigClassMediatorPCMediator : LiveRoomBigClassMediator
    {
        public override string MediatorName => "LiveRoomBigClassMediatorPCMediator";

        public override void OnCreate()
        {
            base.OnCreate();
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }
    }
}
