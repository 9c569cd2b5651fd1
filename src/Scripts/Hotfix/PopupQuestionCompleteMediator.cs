/*
 * Plays a short celebration popup. It loads a spine effect into the content's "loader" child,
 * schedules the window to hide after 2000 ms, then loads and plays a sound on the UI channel.
 * OnRemove disposes the spine.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupQuestionComplete.Main")]
    public class PopupQuestionCompleteMediator : VeryMediator {
        protected AppProxy mProxy;
        
        private PopupWindow Window;
        private UISpineLoader m_spine;
        
        public override string MediatorName => "PopupQuestionCompleteMediator";
        public override void OnCreate() {
            Window = ViewComponent as PopupWindow;
        }

        public override async void OnRegister(object[] args) {
            m_spine = UISpineLoader.LoadSpine(Window.contentPane.GetChild("loader").asLoader3D, "prefab/eff_caidai.prefab");
            // The timer is created before the sound load is awaited, so the two-second hide does
            // not wait on the audio.
            FSTimer.Create(2000, _ => {
                Window.Hide();
            });
            // The sound is played only after its load completes.
            await AudioModule.LoadSound("audio/caidai.mp3");
            AudioModule.PlaySound("audio/caidai.mp3", AudioChannel.UI);
        }
        
        public override void OnRemove()
        {
            if (m_spine != null)
                m_spine.Dispose();
            m_spine = null;
        }
    }
}
