using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;
using IDEGUI.Data;
using PureMVC.Interfaces;

namespace Scripts.Hotfix {
    /// <summary>
    /// Homepage learning tab. Holds the profile, shop, course, toolbar, banner and extension
    /// modules and drives a single avatar tip at a time, queued by id and shown from the per-frame
    /// update.
    /// </summary>
    internal class HomepageContentQuest : HomepageTabContent {
        private AvatarTip _currentTip;
        private readonly List<AvatarTip> _avatarTips = new List<AvatarTip>();
        private AvatarUIComponent _avatarUI;

        private Player3DProxy _player3DProxy;
        private HomepageProxy proxy;
        private AppProxy _appProxy;

        public HomepageContentQuest(GComponent root) : base(root) {
            // The root keeps a back-reference to this tab so code holding only the GComponent can
            // reach it.
            root.data = this;
            scaleContent = root;

            Add(new HomepageUserProfileItem(root.GetChild("userProfile").asCom));
            // The shop item lives inside the profile component, so the "userProfile" child must
            // keep a "player_shop" child.
            Add(new HomepagePlayerShopItem(root.GetChild("userProfile").asCom.GetChild("player_shop").asCom));
            Add(new HomepageCourseModule(root.GetChild("course").asCom));
            Add(new HomepageToolbarsModule(root.GetChild("toolbar").asCom));
            Add(new HomepageBannerItemQuest(root.GetChild("banner").asCom));
            Add(new HomepageExtensionModule(root.GetChild("extension").asCom));
        }

        private GComponent _avatarContainer;

        /// <summary>
        /// The container is a 2x2 holder that the avatar is centred in, so positioning the
        /// container by a tip's offset places the avatar's centre there.
        /// </summary>
        private void ActivateAvatar() {
            _avatarUI = new AvatarUIComponent();
            _avatarUI.ViewComponent.pivot = new Vector2(0.5f, 0.5f);
            _avatarUI.ViewComponent.pivotAsAnchor = true;

            _avatarContainer = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            _avatarContainer.name = "AvatarContainer";
            _avatarContainer.size = new Vector2(2f, 2f);
            _avatarContainer.AddChild(_avatarUI.ViewComponent);
            _avatarUI.ViewComponent.Center();

            _player3DProxy = VeryFacade.Instance.RetrieveProxy(nameof(Player3DProxy)) as Player3DProxy;
        }

        /// <summary>
        /// Disposes the views and drops the queue, so a tip pending at deactivation is never shown
        /// after the next activation.
        /// </summary>
        private void DeactivateAvatar() {
            _avatarUI?.Dispose();
            _avatarContainer?.Dispose();

            _avatarUI = null;
            _avatarContainer = null;
            _currentTip = null;

            _avatarTips.Clear();
        }

        /// <summary>
        /// Hides and detaches the container only when the removed id is the one on screen; a queued
        /// tip with that id is just dropped from the list.
        /// </summary>
        private void RemoveAvatarTip(int id) {
            if (_currentTip != null && _currentTip.id == id) {
                _currentTip = null;

                _avatarContainer.visible = false;
                _avatarContainer.RemoveFromParent();
            }

            var index = _avatarTips.FindIndex(x => x.id == id);
            if (index != -1) {
                _avatarTips.RemoveAt(index);
            }
        }

        /// <summary>
        /// Stops audio and hides the bubble without releasing the current tip, so no new tip is
        /// picked until the current one is removed.
        /// </summary>
        private void ClearAvatarTipInfo() {
            if (_currentTip != null) {
                _avatarUI?.StopAudioExternal();
                _avatarUI?.TriggerBubble(false);
            }
        }

        /// <summary>
        /// Only one tip is kept: any shown tip and the whole queue are discarded before the new
        /// request is queued and shown.
        /// </summary>
        private void AddAvatarTip(AvatarTip request) {
            // Replace old one.
            if (_currentTip != null) {
                RemoveAvatarTip(_currentTip.id);
            }

            // Overwrite old old one.
            RemoveAvatarTip(request.id);

            _avatarTips.Clear();
            _avatarTips.Add(request);
            // With a single entry the sort has no effect, but it keeps the queue ordered by id if
            // more entries are ever kept.
            _avatarTips.Sort((x, y) => x.id.CompareTo(y.id));

            TickAvatarTips();
        }

        private void ClearAvatarTips() {
            if (_currentTip != null) {
                RemoveAvatarTip(_currentTip.id);
            }

            _avatarTips.Clear();
        }

        /// <summary>
        /// Runs every frame; does nothing until the avatar model exists, and only dequeues when no
        /// tip is showing, so a queued tip waits for the model to load.
        /// </summary>
        private void TickAvatarTips() {
            if (AvatarMgr.Instance.PlayerModel == null) return;
            if (_currentTip == null && _avatarTips.Count > 0) {
                var tip = _avatarTips[0];
                _currentTip = tip;
                _avatarTips.RemoveAt(0);

                // The container must already exist, so this only works between Activate and
                // Deactivate.
                _avatarContainer.visible = true;

                var tips = string.Empty;

                if (!string.IsNullOrEmpty(_currentTip.tips)) {
                    var t = AvatarTip.TipsFromId(_currentTip.tips);
                    // A known child nickname is prefixed with a full-width comma; a missing text
                    // lookup then yields the nickname followed by an empty tip.
                    if (!string.IsNullOrEmpty(_appProxy.UserInfo?.childNickname)) {
                        tips = _appProxy.UserInfo.childNickname + "，" + t;
                    } else {
                        tips = t ?? "";
                    }
                }

                (_currentTip.parent ?? tip.target as GComponent)?.AddChild(_avatarContainer);
                _avatarContainer.xy = tip.offset;
                _avatarContainer.relations.ClearAll();
                // Old relations are cleared so the container follows only this tip's target; the
                // offset set above is relative to the target centre.
                _avatarContainer.AddRelation(tip.target, RelationType.Center_Center);

                var animEnum = AvatarUIComponent.AnimEnum.weixiao;
                var itemEnum = AvatarUIComponent.ItemEnum.None;
                // A fresh dress-up switches idle tips to the photo pose; the flag is reset once
                // any tip has been shown.
                var idleAnimEnum = _player3DProxy.JustDressUp ? AvatarUIComponent.AnimEnum.paizhaodongzuo : AvatarUIComponent.AnimEnum.wo;
                AvatarUIComponent.TaskAudioEnum taskAudioEnum = MapAudioId(_currentTip.tips);

                // Ids 2, 3, 5 and 6 override the animation, prop or audio picked from the tip
                // text; other ids keep the defaults.
                switch (_currentTip.id) {
                    case 5:
                        animEnum = AvatarUIComponent.AnimEnum.Paishousahua;
                        taskAudioEnum = AvatarUIComponent.TaskAudioEnum.AllCompleted;
                        break;
                    case 3:
                        animEnum = idleAnimEnum;
                        itemEnum = AvatarUIComponent.ItemEnum.Photo;
                        break;
                    case 2:
                        animEnum = idleAnimEnum;
                        itemEnum = AvatarUIComponent.ItemEnum.Clothes;
                        break;
                    case 6:
                        animEnum = AvatarUIComponent.AnimEnum.Paishousahua;
                        break;
                    default:
                        break;
                }

                _avatarUI.Show(animEnum, itemEnum, taskAudioEnum, 
                    tips, _currentTip.flip, _currentTip.actionDesc, _currentTip.callback);

                _player3DProxy.JustDressUp = false;
            }
        }

        /// <summary>
        /// Maps a tip text id to its voice line; every expired-incomplete variant shares one clip
        /// and unknown ids get no audio.
        /// </summary>
        AvatarUIComponent.TaskAudioEnum MapAudioId(string tipId)
        {
            switch (tipId)
            {
                case "AvatarTip_PreClassPreviewUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.PreClassPreview;
                case "AvatarTip_PreClassPracticeUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.PreClassPracticeHigh;
                case "AvatarTip_PostClassSummaryUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.PostClassSummary;
                case "AvatarTip_ConsolidationPracticeUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.ConsolidationExercise;
                case "AvatarTip_CorrectMistakeUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.ErrorCorrection;
                case "AvatarTip_PreClassPracticeExpiredIncompleteTips":
                case "AvatarTip_PreClassPreviewExpiredIncompleteTips":
                case "AvatarTip_ConsolidationPracticeExpiredIncompleteTips":
                case "AvatarTip_PostClassSummaryExpiredIncompleteTips":
                case "AvatarTip_CorrectMistakeExpiredIncompleteTips":
                    return AvatarUIComponent.TaskAudioEnum.RewardExpiredPreTask;
                case "AvatarTip_CourseWillBeUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.CourseUnlockSoon;
                case "AvatarTip_CourseUnlockedTips":
                    return AvatarUIComponent.TaskAudioEnum.CourseCompleted;
                case "AvatarTip_CourseAttendedNotFinishedTips":
                    return AvatarUIComponent.TaskAudioEnum.ContinueCourse;
                case "AvatarTip_ExistNewEquipTips":
                    return AvatarUIComponent.TaskAudioEnum.NewItem;
                case "AvatarTip_TryNewSuitTips":
                    return AvatarUIComponent.TaskAudioEnum.NewOutfit;
                case "AvatarTip_TakePhotoTips":
                    return AvatarUIComponent.TaskAudioEnum.TakePhoto;
                default:
                    return AvatarUIComponent.TaskAudioEnum.None;
            }
        }
        public override void Activate() {
            base.Activate();

            // Proxies are looked up on each activation because the avatar and tip code reads them
            // and they may be replaced between sessions.
            proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            
            //文案化修改
            Tutorial tutorial = proxy.model.Get<Tutorial>();
            if (tutorial != null)
            {
                // Overwrites the first guide step text in the shared tutorial data, so any other
                // reader of this tutorial sees the new text too.
                var data =  tutorial.GetTutorialData("tutorial_homepage_coding_guide");
                if (data != null)
                {
                    data.steps[0].text = "从这里快速开始学习";
                }
            }
            
            this.Get<HomepageToolbarsModule>().SetBtnTypewrittingVisible(true);
            AddTask(new HomepageRecommendQuestTask(this));
            AddTask(new HomepageLiveTask(this));
            AddTask(new HomepageUserProfileTask(this));
            AddTask(new HomepagePlayerShopTask(this));
            AddTask(new HomepageBannerTask(this));
            AddTask(new HomepageTypingGameTask(this));
            AddTask(new HomepagePredownloadTask(this));

            AddTask(new HomepageChangeDescTask(this));
            AddTask(new HomepageLocalCCTask(this));
            
            // Must be removed in Deactivate; an extra subscription would tick tips twice per
            // frame.
            AppModule.onUpdate += OnUpdate;

            ActivateAvatar();
        }

        public override void Deactivate() {
            AppModule.onUpdate -= OnUpdate;

            DeactivateAvatar();

            // Resets the tab to loading so the next activation starts from the loading page.
            statusCtrl?.SetSelectedPage(statusLoading);
            base.Deactivate();
        }

        /// <summary>
        /// With no network at all the failure is handled here: the tab shows failed only when no
        /// view task for the homepage proxy is still queued.
        /// </summary>
        public override bool HandleNetworkError() {
            var model = proxy.model;
            if (!model.ExistAnyNetwork()) {
                if (!ViewTaskQueue.Instance.ExistAny(proxy)) {
                    SetStatus(proxy, RequestTask.Status.Failed);
                }
                return true;
            }
            return base.HandleNetworkError();
        }
        
        /// <summary>
        /// When the screen is narrower than the design ratio, content fills the parent width and
        /// shrinks by width, e.g. 1280 wide over a 1600 design gives 0.8; otherwise it stays at
        /// design width, centred.
        /// </summary>
        protected override float ScaleContentImpl(Vector2 design, Vector2 actual) {
            var dr = design.x / design.y;
            var ar = actual.x / actual.y;

            var scaleFactor = 1f;
            if (ar < dr) {
                scaleContent.x = 0f;
                scaleContent.width = root.parent.width;
                scaleFactor = actual.x / design.x;
            } else {
                scaleContent.width = design.x;
                scaleContent.x = (root.parent.width - design.x) * 0.5f;
            }
            
            this.Get<HomepageBannerItemQuest>().ScaleContent(scaleFactor);
            this.Get<HomepageExtensionModule>().ScaleContent(scaleFactor);
            this.Get<HomepageMissedCourseModule>().ScaleContent(scaleFactor);
            
            // Shrunk banner and extension modules free vertical space, which is added to the
            // course module height together with any growth of the scaled container.
            if (scaleFactor < 1) {
                var deltaHeight = 0f;
                var banner = this.Get<HomepageBannerItemQuest>();
                var extension = this.Get<HomepageExtensionModule>();
                var courseModule = this.Get<HomepageCourseModule>();

                deltaHeight += HomepageBannerItemQuest.DESIGN_SIZE.y - banner.View.actualHeight;
                deltaHeight += HomepageExtensionModule.DESIGN_SIZE.y - extension.View.actualHeight;
                
                courseModule.View.height = courseModule.View.initHeight + scaleContent.height - scaleContent.initHeight + deltaHeight;
            }
            
            return scaleFactor;
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status) {
            // The page view is tracked only on the transition into success, not on repeated
            // success updates.
            if (this.status != RequestTask.Status.Success && status == RequestTask.Status.Success) {
                UniversalEventTrack.TrackCodingMajorPageShow();
            }
            base.SetStatus(proxy, status);
        }

        public override void ProcessTask(ViewRequestTask task) {
            if (task is HomepageRecommendQuestTask) {
                this.Get<HomepageCourseModule>().SetStatus(proxy, task.status);
                this.Get<HomepageExtensionModule>().SetStatus(proxy, task.status);
                if (task.status == RequestTask.Status.Success) {
                    CheckTutorials();
                    var courseProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                    var model = proxy.GetRecommendLevel();
                    if (model.unitData != null) {
                        // Related extension courses are requested only for units never attended,
                        // and at most once per template and level every 300 seconds.
                        if (model.unitData.unitUser.attendTime == 0) {
                            var subjectId = model.unitData.unitUser.subjectId;
                            var templateId = model.unitData.unitUser.templateId;
                            var courseLevel = model.unitData.unitUser.courseLevel;
                            var relatedExtendCourseModel = courseProxy.model.Get<RelatedExtendCourseModel>();
                            var requestTime = relatedExtendCourseModel.GetRequestTime(templateId, courseLevel);
                            var curtime = TimeUtil.GetTimestampSecond();
                            if (curtime - requestTime > 300) {
                                ViewTaskQueue.Instance.Add(new RelatedExtendCourseTask(this, subjectId, templateId, courseLevel), true);
                                relatedExtendCourseModel.AddRequestTime(templateId, courseLevel, curtime);
                            }
                        }
                    }

                    // Runs on every successful recommend result, whether or not a unit exists.
                    courseProxy.CheckIsHasQuestion(false);
                }
            }
        }

        public override void HandleNotification(INotification notification) {
            if (notification.Name == "EVENT_QUEST_ANIM_FINISHED") {
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

                var levelModel = proxy.GetRecommendLevel();
                // While a recommended unit or a weekly quest is unfinished the course view is
                // refreshed in place; otherwise the recommendation is reloaded.
                if ((levelModel != null && levelModel.existRecommend && !levelModel.unitData.IsFinished) ||
                    appProxy.QuestManager.GetWeeklyStudyQuests().Exists(x => !x.IsCompleted)) {
                    appProxy.QuestManager.RefreshWeeklyStudyQuestStatus();
                    
                    this.Get<HomepageCourseModule>().SetStatus(proxy, status);
                    CheckTutorials();
                } else {
                    this.Get<HomepageCourseModule>().SetStatus(proxy, RequestTask.Status.Activated);
                    AddTask(new HomepageRecommendQuestTask(this));
                }
            } else if (notification.Name == "EVENT_ADD_AVATAR_TIP") {
                // The body must be an AvatarTip; any other type throws on the cast.
                AddAvatarTip((AvatarTip) notification.Body);
            } else if (notification.Name == "EVENT_CLEAR_AVATAR_TIP") {
                ClearAvatarTips();
            } else if (notification.Name == "EVENT_CLEAR_AVATAR_TIPINFO") {
                ClearAvatarTipInfo();
            }
            else {
                base.HandleNotification(notification);
            }
        }

        void OnUpdate() {
            TickAvatarTips();
#if UNITY_EDITOR
            TestUIStates();
#endif
        }

        public override bool CheckTutorials() {
            // The guide is not started over a modal window or during automated test runs, and
            // needs a valid user id.
            if (GRoot.inst.hasModalWindow(GRoot.inst)) {
                HotLog.Debug("[Universal]CheckTutorials exist modal window!");
                return false;
            }
            
            if (AppDefines.IsAirTest) {
                return false;
            }

            var tutorial = proxy.model.Get<Tutorial>();
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy.UserId < 0L) {
                return false;
            }
            
            // 首页编程引导开始
            if (!tutorial.IsTutorialFinished(appProxy.UserId, "tutorial_homepage_coding_guide")) {
                var levelModel = proxy.GetRecommendLevel();
                if ((levelModel != null && levelModel.existRecommend && !levelModel.unitData.IsFinished) ||
                    appProxy.QuestManager.GetWeeklyStudyQuests().Exists(x => !x.IsCompleted)) {
                    return CheckTutorial(appProxy, tutorial, "tutorial_homepage_coding_guide");
                }
            }
            // 首页编程引导结束
            
            return false;
        }

        /// <summary>
        /// Returns true only when a step was entered and the step notification was sent; the
        /// targets can be null for steps other than the first.
        /// </summary>
        private bool CheckTutorial(AppProxy appProxy, Tutorial tutorial, string tutorialId) {
            if (!tutorial.IsTutorialFinished(appProxy.UserId, tutorialId)) {
                var curTutorialStep = tutorial.EnterTutorial(appProxy.UserId, tutorialId);
                if (curTutorialStep != null) {
                    var target = GetTutorialTarget(tutorialId, curTutorialStep.id);
                    Facade.SendNotification("EVENT_ENTER_TUTORIAL_STEP", new object[] { tutorial, target.sourceTarget, target.targetObj });
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Only step 0 of the coding guide has a target, the course module; all other steps return
        /// nulls.
        /// </summary>
        private (GObject sourceTarget, GObject targetObj) GetTutorialTarget(string tutorialId, int tutorialStep) {
            if (tutorialId == "tutorial_homepage_coding_guide") {
                if (tutorialStep == 0) {
                    var courseModule = Get<HomepageCourseModule>();
                    return (courseModule.View, courseModule.View);
                }
            }
            return (null, null);
        }

        /// <summary>
        /// Debug key handler run every frame in the editor only: J cycles the recommend model
        /// through states by counter modulo 5 (value 2 changes nothing), K toggles the next week
        /// unlock time.
        /// </summary>
        void TestUIStates() {
            if (Input.GetKeyDown(KeyCode.J)) {
                var homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

                var recommend = homepageProxy.GetRecommendLevel();
                if (counter % 5 == 0) {
                    recommend.existCourses = true;
                    recommend.existRecommend = true;
                    recommend.unitData.unitUser.locked = true;
                    recommend.unitData.unitUser.openTime = TimeUtil.GetTimestampMillisecond() + 10000;
                }

                if (counter % 5 == 1) {
                    recommend.existCourses = true;
                    recommend.existRecommend = true;
                    recommend.unitData.unitUser.locked = false;
                    recommend.unitData.unitUser.finishTime = TimeUtil.GetTimestampMillisecond() - 1900;
                }

                if (counter % 5 == 3) {
                    recommend.existCourses = false;
                    recommend.existRecommend = true;
                }

                if (counter % 5 == 4) {
                    recommend.existCourses = true;
                    recommend.existRecommend = false;
                }

                appProxy.QuestManager.RefreshWeeklyStudyQuestStatus();
                
                Get<HomepageCourseModule>().SetStatus(proxy, status);
                CheckTutorials();

                counter++;
                Debug.Log("counter=" + counter);
            } else if (Input.GetKeyDown(KeyCode.K)) {
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                if (appProxy.QuestManager.NextWeekStudyUnlockTime == 0) {
                    appProxy.QuestManager.SetNextWeekStudyUnlockTime((TimeUtil.GetTimestampMillisecond() / 1000) + 3000);
                } else {
                    appProxy.QuestManager.SetNextWeekStudyUnlockTime(0);
                }
            }
        }

        /// <summary>
        /// Static, so the cycle position carries across tab instances.
        /// </summary>
        private static int counter = 0;
    }
}
