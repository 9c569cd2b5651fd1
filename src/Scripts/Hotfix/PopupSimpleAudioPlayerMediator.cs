/*
 * A FairyGUI popup that plays audio from a URL passed in at registration. OnCreate makes the view
 * full screen and wires the close button. OnRegister builds an AudioPlayerControl on the audioCtl
 * child with a new AudioPlayer, and OnRemove disposes that control.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FairyGUI;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupSimpleAudioPlayer.Common")]
    public class PopupSimpleAudioPlayerMediator : VeryMediator
    {
        public override string MediatorName => "PopupSimpleAudioPlayerMediator";
        private GComponent _mainView;
        private AudioPlayerControl _audioCtl;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            ViewComponent.MakeFullScreen();
            _mainView = (ViewComponent as Window).contentPane;
            _mainView.GetChild("btnClose").onClick.Add(() =>
            {
                Hide();
            });
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister");
            // args[0] must be the URL string; the cast throws if it holds another type, and an
            // empty array throws on indexing.
            string url = (string)args[0];
            Debug.Log(MediatorName + " url:" + url);
            _audioCtl = new AudioPlayerControl(_mainView.GetChild("audioCtl").asCom, new AudioPlayer(), url, true, false);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // The ?. covers a removal that happens before any OnRegister has created a control.
            _audioCtl?.Dispose();
        }

        void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }
    }
}
