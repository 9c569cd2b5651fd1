/*
 * An OJ entry tile with a red dot shown until the current user first clicks it, remembered in
 * PlayerPrefs under a key that includes the user id. A click fetches an OJ code from AppProxy and
 * opens an external callback URL, with a host chosen by WebAPI.IsTesting, in the system browser,
 * passing the code and the user id. A delayed-call guard drops repeat clicks until it fires.
 */
using DG.Tweening;
using FairyGUI;
using IDEGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    internal class HomepageOJItem : StatusItem
    {
        private Controller dotController;
        private AppProxy appProxy;
        private Sequence delayClickTween;

        public HomepageOJItem(GComponent root) : base(root)
        {
            root.RegisterClick(OnClickSpecialItem);
            dotController = root.GetController("dot");
            
            var type = (Controller) root.GetController("type");
            type.SetSelectedPage("oj");
        }

        protected override async void SetContent(PureMVC.Interfaces.IProxy proxy)
        {
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Only the key's presence matters; dot index 1 shows the marker and 0 hides it.
            bool hasEnteredOj = PlayerPrefs.HasKey("OJ_CPP_CLICKED" + appProxy.UserId.ToString());
            dotController.selectedIndex = hasEnteredOj ? 0 : 1;
        }

        protected virtual void OnClickSpecialItem()
        {
            EnterOJ();
            // EnterOJ is async void and not awaited, so the click is recorded and the dot cleared
            // right away, even if the code fetch later fails.
            PlayerPrefs.SetString("OJ_CPP_CLICKED" + appProxy.UserId.ToString(), "clicked");
            PlayerPrefs.Save();
            dotController.selectedIndex = 0;
        }

        private async void EnterOJ()
        {
            // While delayClickTween is pending further clicks do nothing; the delayed call clears
            // it after the delay of 1.
            if (delayClickTween != null) return;
            delayClickTween = UtilityHelper.DelayedCall(1, () =>
            {
                delayClickTween = null;
            });
            
            if(Facade.RetrieveProxy("LessonProxy")is LessonProxy lessonProxy)
            {
                var subjects = lessonProxy.model.Get<SubjectsModel>();
                UniversalEventTrack.TrackOjClick(subjects);
            }
           
            var code = await appProxy.GetOJCode();
            // An empty code ends the click silently, with no URL opened.
            if (code == "")
            {
                return;
            }
            string OJURL = "";
            if (WebAPI.IsTesting)
            {
                OJURL = string.Format("https://testing.oj.example/callback/code/?code={0}&userId={1}", code,
                    appProxy.UserId);
            }
            else
            {
                OJURL = string.Format("https://oj.example/callback/code/?code={0}&userId={1}", code, appProxy.UserId);
            }

            UnityEngine.Application.OpenURL(OJURL);
        }
    }
}
