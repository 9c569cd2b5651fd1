/*
 * Builds and runs the homepage tab. The constructor wraps each named child of the root in its item
 * or module and adds it. Activate fetches the HomepageProxy, marks six sections as loaded at once,
 * queues request tasks for the remaining data and sets up scrolling. Later calls read the proxy
 * field set in Activate, so HandleNetworkError and CheckTutorials rely on Activate having run.
 * Other methods adjust item sizes on scaling, turn network loss into a failed status, track the
 * first successful show, toggle the OJ entry and start the homepage coding tutorial on the
 * recommended level.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    internal class HomepageContent : HomepageTabContent
    {
        #region Fields

        HomepageProxy proxy;
        private Controller showOJCtrl;
        #endregion

        #region Ctor

        public HomepageContent(GComponent root) : base(root)
        {
            // Stores this content on the root so code holding only the component can reach it.
            root.data = this;
            scaleContent = root;
            showOJCtrl = root.GetController("show_oj");
            // Index 0 hides the OJ entry until ShowCppOJ decides otherwise.
            showOJCtrl.SetSelectedIndex(0);
            Add(new HomepageUserProfileItem(root.GetChild("userProfile").asCom));
            // The player shop component is nested inside the user profile component.
            Add(new HomepagePlayerShopItem(root.GetChild("userProfile").asCom.GetChild("player_shop").asCom));
            Add(new HomepageRecommendLevelItem(root.GetChild("recommend").asCom));
            Add(new HomepageBannerItem(root.GetChild("banner").asCom));
            Add(new HomepageCreationItem(root.GetChild("creation").asCom));
            Add(new HomepageSpecialItem(root.GetChild("special").asCom));
            Add(new HomepageOJItem(root.GetChild("oj_item").asCom));
            Add(new HomepageSamllExamItem(root.GetChild("exam_item").asCom));
            Add(new HomepageLiveItem(root.GetChild("live").asCom));
            Add(new HomepageToolbarsModule(root.GetChild("toolbar").asCom));
            Add(new HomepageSquareItem(root.GetChild("square").asCom));
        }

        #endregion

        #region IPageContentPassive

        public override void Activate()
        {
            base.Activate();
            proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            Get<HomepageToolbarsModule>().SetBtnTypewrittingVisible(true);
            // These sections are marked Success with the proxy immediately, with no request; the
            // remaining sections are driven by the tasks queued below, each constructed with this
            // content.
            Get<HomepageCreationItem>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageSpecialItem>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageOJItem>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageSamllExamItem>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageSquareItem>().SetStatus(proxy, RequestTask.Status.Success);
            Get<HomepageToolbarsModule>().SetStatus(proxy, RequestTask.Status.Success);
            AddTask(new HomepageRecommendTask(this));
            AddTask(new HomepageLiveTask(this));
            AddTask(new HomepageUserProfileTask(this));
            AddTask(new HomepagePlayerShopTask(this));
            AddTask(new HomepageBannerTask(this));
            AddTask(new HomepagePredownloadTask(this));
            AddTask(new HomepageChangeDescTask(this));
            AddTask(new HomepageLocalCCTask(this));
            // Bounds are refreshed first so contentHeight is current. Touch dragging and mouse
            // wheel scrolling are enabled only when the content is taller than the view, and each
            // activation starts scrolled to the top.
            root.EnsureBoundsCorrect();
            root.scrollPane.touchEffect = root.scrollPane.contentHeight > root.scrollPane.viewHeight;
            root.scrollPane.mouseWheelEnabled = root.scrollPane.contentHeight > root.scrollPane.viewHeight;
            root.scrollPane.ScrollTop();
        }

        protected override float ScaleContentImpl(Vector2 design, Vector2 actual)
        {
            float scale = base.ScaleContentImpl(design, actual);
            // Example: with a factor of 1.25, a profile view at scale 1 becomes 0.8 and a
            // recommend view at y 500 moves to 400, while the banner receives the factor to handle
            // itself.
            if (scale != 1)
            {
                var userProfile = Get<HomepageUserProfileItem>();
                var toolbars = Get<HomepageToolbarsModule>();
                var recommend = Get<HomepageRecommendLevelItem>();
                var banner = Get<HomepageBannerItem>();

                userProfile.View.scale /= scale;
                toolbars.View.scale /= scale;
                recommend.View.y /= scale;
                banner.ScaleContent(scale);
            }
            return scale;
        }

        public override bool HandleNetworkError()
        {
            // With no network at all the error counts as handled (true). The status turns Failed
            // only when the task queue holds nothing for this proxy, so Failed is not set while
            // requests for it are still queued.
            if (!proxy.model.ExistAnyNetwork())
            {
                if (!ViewTaskQueue.Instance.ExistAny(proxy))
                {
                    SetStatus(proxy, RequestTask.Status.Failed);
                }
                return true;
            }
            else
            {
                // When some network is available, the base handling decides.
                return base.HandleNetworkError();
            }
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            // The stored status is read before base.SetStatus, so the page-show event fires only
            // on a change from a non-Success status to Success, not on a repeated Success.
            if(this.status != RequestTask.Status.Success && status == RequestTask.Status.Success)
            {
                UniversalEventTrack.TrackCodingMajorPageShow();
            }
            base.SetStatus(proxy, status);
        }

        protected override void SetContent(IProxy proxy)
        {
            base.SetContent(proxy);
        }

        public void ShowCppOJ()
        {
            // True for the Windows and macOS editors and players: the negated chain is true for
            // WindowsEditor, OSXEditor or WindowsPlayer, and OSXPlayer is added by the final or.
            bool isDesktopPlatform = !(UnityEngine.Application.platform != RuntimePlatform.WindowsEditor && UnityEngine.Application.platform != RuntimePlatform.OSXEditor &&
                                      UnityEngine.Application.platform != RuntimePlatform.WindowsPlayer) || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer;
            // On other platforms, or before the content has loaded, the OJ controller keeps its
            // current index.
            if (status == RequestTask.Status.Success && isDesktopPlatform)
            {
                var lessonProxy = Facade.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
                var subjectsModel = lessonProxy?.model.Get<SubjectsModel>();
                if (subjectsModel != null)
                {
                    // The entry shows (index 1) when any of subjects 21, 3 or 19 exists and is
                    // hidden again otherwise; the show event is tracked only when it is shown.
                    bool showOJCppSub = subjectsModel.ExistSubject(21) || subjectsModel.ExistSubject(3) || subjectsModel.ExistSubject(19);
                    showOJCtrl.SetSelectedIndex(showOJCppSub ? 1 : 0);
                    if (showOJCppSub)
                    {
                        UniversalEventTrack.TrackOjShow(subjectsModel);
                    }
                }
            }
        }

        public override bool CheckTutorials()
        {
            // A tutorial is never started while a modal window is open, in an AirTest run, or with
            // a negative user id.
            if (GRoot.inst.hasModalWindow(GRoot.inst))
            {
                HotLog.Debug("[Universal]CheckTutorials exist modal window!");
                return false;
            }

            if (AppDefines.IsAirTest)
            {
                return false;
            }
            var tutorial = proxy.model.Get<Tutorial>();
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy.UserId < 0)
            {
                return false;
            }
            // Only the homepage coding guide is checked, and only when a recommended level exists
            // and the recommend item has loaded, since the tutorial points at that item's start
            // button.
            if (!tutorial.IsTutorialFinished(appProxy.UserId, "tutorial_homepage_coding_guide"))
            {
                var level = proxy.GetRecommendLevel();
                if (level != null)
                {
                    var item = Get<HomepageRecommendLevelItem>();
                    if (level.existRecommend && item.Status == RequestTask.Status.Success)
                    {
                        return CheckTutorial(appProxy, tutorial, "tutorial_homepage_coding_guide");
                    }
                }
            }
            return false;
        }
        
        private bool CheckTutorial(AppProxy appProxy, Tutorial tutorial, string tutorialId)
        {
            if (!tutorial.IsTutorialFinished(appProxy.UserId, tutorialId))
            {
                // When EnterTutorial returns null, nothing is sent and the result is false.
                TutorialStep tutorialStep = tutorial.EnterTutorial(appProxy.UserId, tutorialId);
                if (tutorialStep != null)
                {
                    (GObject targetContainer, GObject targetObject) target = GetTutorialTarget(tutorialId, tutorialStep.id);
                    // The notification payload is an array holding the tutorial, the target
                    // container and the target object, in that order.
                    Facade.SendNotification("EVENT_ENTER_TUTORIAL_STEP", new object[] {tutorial, target.targetContainer, target.targetObject});
                    return true;
                }
            }
            return false;
        }
        
        (GObject targetContainer, GObject targetObject) GetTutorialTarget(string tutorialId, int tutorialStep)
        {
            // Only step 0 of the coding guide has a target, the recommend item's btnStart; every
            // other pair yields two nulls.
            if (tutorialId == "tutorial_homepage_coding_guide")
            {
                if (tutorialStep == 0)
                {
                    var item = Get<HomepageRecommendLevelItem>();
                    var root = item.View;
                    return (root, root.GetChild("btnStart"));
                }
            }
            return (null, null);
        }
        #endregion
    }
}
