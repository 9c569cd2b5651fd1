/*
 * Specializes QuestionClassViewController with isQuestion false, mostly to decide whether the IM
 * entry widget is shown and whether it is primary. Scene events drive the state: HandleChangeScene
 * clears the calculus and mobile-IM flags and makes the widget primary, HandleSceneInitialized
 * computes _showIM from course, audit, unit-type and live-course checks, and the calculus
 * enter/exit handlers hide or restore the widget. ApplyIMVisibility is where _isInCalculus,
 * _showIM and walkie-talkie playback become widget visibility. Several base hooks are overridden
 * with empty bodies, so those base behaviors do not run here.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using static Dravilix.Morton3D.Player.EventBuilder;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
namespace Scripts.Hotfix
{
    public class StageClassViewController : QuestionClassViewController
    {
        protected override string TAG => "[StageClassViewController]";

        protected override bool isQuestion => false;

        private bool _isInCalculus = false;

        private bool _mobileIMInited = false;
        private bool _mobileIMIniting = false;

        public StageClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            // The cached HTTP headers are serialized to JSON and handed to the native layer once,
            // at construction.
            NativeViewController.Instance.SetCommonHeaderToMobile(GetHeaderJson());
        }

        private string GetHeaderJson()
        {
            var headers = HttpRequest.Instance.GetCachedHeader();
            return JsonMapper.ToJson(headers);
        }

        private bool IsNeedNative()
        {
            // True only on a Stage page whose current action object has an H5 source; a missing
            // proxy, learning proxy or action object gives false.
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy != null)
            {
                var actionObject = courseProxy?.LearningProxy?.ActionObject;
                var result = actionObject != null &&
                       courseProxy.ScenePageType == Scene.PageType.Stage &&
                       actionObject.SourceType == MortonObjectType.H5;
                return result;
            }

            return false;
        }

        protected override void OnMsgArrived(string msg)
        {
        }
        public override void HandleNotification(INotification notification)    
        {
            base.HandleNotification(notification);
        }

        protected override void HandleAudioPlayToInterruptMedia()
        {
            NativeViewController.Instance.InterruptMedia();
        }
        protected override async void OnClickBtnIM()
        {
            if(!IsNeedNative())
            {
                base.OnClickBtnIM();
                return;
            }
            
            base.OnClickBtnIM();
            return;
        }

        private Vector2 GetBtnIMPosition()
        {
            // Moves the button to its original entry position just long enough to read that global
            // point, then restores it so nothing visible changes.
            var pos = _btnIm.position;
            _btnIm.position = _imEntryOriginalPos;

            var localPos = _btnIm.LocalToGlobal(Vector2.zero);

            // 调回原来的位置
            _btnIm.position = pos;
            float feature = 0;
            return new Vector2(Screen.width - 100 * feature, localPos.y);
        }

        private async void OnGetIDECode()
        {
            if (_appProxy != null)
            {
                string currentCode = await _appProxy.GetIDECode();
                // The IDE code is UTF-8 encoded and then Base64 encoded before it is sent to the
                // native side.
                NativeViewController.Instance.NotifyCurrentCode(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(currentCode)));
            }
        }

        private async void InitMobileIM()
        {
        }

        public override void InitPromptTips()
        {
        }

        protected override void InitPresetVoice()
        {
        }

        protected override void HandleCrmPrompt(List<Prompt> crmPrompt)
        {
        }


        protected override void OnAddToStage()
        {

        }

        // 修改 IsPrimary，不要直接修改指针，指针为null时，如果语音销毁后无法退出IM
        private void SetIsPrimary(bool value)
        {
            // The null check lets scene and calculus handlers run when no widget exists.
            if (ImEntryWidget != null)
                ImEntryWidget.IsPrimary = value;
        }

        private void SetNativeIMVisible(bool visible)
        {
        }

        private void ApplyIMVisibility()
        {
            if (ImEntryWidget == null) return;

            if (_isInCalculus)
            {
                // In calculus: always hide IM UI and native IM
                ImEntryWidget.IsPrimary = false;
                // In calculus mode the widget is hidden regardless of _showIM or walkie-talkie
                // playback.
                ImEntryWidget.View.visible = false;
                SetNativeIMVisible(false);
            }
            else
            {
                // Show IM UI for stage/question based on _showIM flag or walkie-talkie playing
                ImEntryWidget.View.visible = _showIM || WalkieTalkieManager.IsPlaying;
                SetNativeIMVisible(_showIM || WalkieTalkieManager.IsPlaying);
            }
        }

        protected override void OnIMEntryCreated(IMEntryWidget iMEntryWidget)
        {
            // Reset all IM-related state on new scene
            iMEntryWidget.Initialized = false;
            // Reset so the widget stays hidden and non-primary until HandleSceneInitialized marks
            // it initialized and ApplyIMVisibility decides.
            iMEntryWidget.IsPrimary = false;

            // Hide until HandleSceneInitialized is called
            iMEntryWidget.View.visible = false;
        }

        public void HandleEnterCalculus()
        {
            // The flag is set before ApplyIMVisibility, which reads it.
            _isInCalculus = true;
            SetIsPrimary(false);
            ApplyIMVisibility();
        }

        public void HandleExitCalculus()
        {
            _isInCalculus = false;
            // Primary is restored unconditionally; visibility then follows _showIM and
            // walkie-talkie playback.
            SetIsPrimary(true);
            ApplyIMVisibility();
        }

        public void HandleChangeScene(Scene scene)
        {
            // Reset state when changing scenes
            _isInCalculus = false;

            // 重置灵动分身状态
            _mobileIMInited = false;
            _mobileIMIniting = false;

            // Each scene change makes the widget primary again, even if calculus mode was active
            // before.
            SetIsPrimary(true);

            // Clears queued walkie-talkie audio; each step is null-conditional, so a missing class
            // instance or manager is skipped.
            IMHelper.Instance.OnlineClassInstance?.WalkieTalkieManager?.ClearQueue();
        }

        public void HandleMortongShutDown()
        {
            // No special handling needed for IM
        }

        public void HandleSceneInitialized(Scene scene)
        {
            // Mobile IM flags are cleared here as well as in HandleChangeScene, so either event
            // alone resets them.
            _mobileIMInited = false;
            _mobileIMIniting = false;

            // Starts false so a missing course proxy leaves IM hidden.
            _showIM = false;
            if (_courseProxy != null)
            {
                _showIM = _courseProxy.BuildSceneIMShow();
                // IM shows only if the scene allows it, audit mode is off, a learning unit exists
                // that is not an exam paper, and the course is formal; the live-course check
                // follows.
                _showIM = (_showIM &&
                    !AppModule.IsAudit && ///送审模式
                    _learningUnit != null && _learningUnit.unitType != UnitTypeDefine.ExamPaper && ///不是课后习题
                    SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId)); ///是正式期课程

                _showIM &= (!AppModule.IsInLiveCourse); //并且不在直播课中
            }

            // IM flags are now available
            if (ImEntryWidget != null)
            {
                ImEntryWidget.Initialized = true;

                // 特殊情况: 语音播放时，切换非题目页，会清空全局语音队列，导致语音播放时
                // 出现中途语音被跳过现象并且ImEntryWidget.isPlaying未释放的bug.此时动效无法执行，并且进入不通课程后无法正常退出.
                // 此时可以通过HandleSceneInitialized来判断与Native拉起的WaveUI状态一致.如果状态不一致，则强制关闭UI
                var state = ImEntryWidget.GetWavState();
                // A non-empty wave state other than "off" while nothing is playing counts as
                // mismatched and forces completion.
                if (!WalkieTalkieManager.IsPlaying && !string.IsNullOrEmpty(state) && state != "off")
                {
                    ImEntryWidget.CompleteWalkieTalkie();
                }
            }
            else
            {
                LogInternal($"HandleSceneInitialized ImEntryWidget is null");
            }
            // Runs in both branches; it returns early when the widget is null.
            ApplyIMVisibility();
        }

        public void HandleActionObjectChanged(IActionObject actionObject)
        {
            if (_isInCalculus)
            {
                ApplyIMVisibility();
            }
            else
            {
                ApplyIMVisibility();
            }
        }


        public override void OnRemove()
        {
            // The base removal runs first, then the widget is marked uninitialized.
            base.OnRemove();
            // Reset IM state codes
            if (ImEntryWidget != null)
                ImEntryWidget.Initialized = false;
        }

        protected override void HandleIMPopupViewOpen()
        {
            // Popup open and close reach the base only while the widget is primary, so in calculus
            // mode these base handlers are skipped.
            if (ImEntryWidget != null && ImEntryWidget.IsPrimary)
            {
                base.HandleIMPopupViewOpen();
            }

        }

        protected override void HandleIMViewClosed()
        {
            if (ImEntryWidget != null && ImEntryWidget.IsPrimary)
            {
                base.HandleIMViewClosed();
            }
        }

        protected override void HandleIDETopContainerStatus(bool visible)
        {
        }
        protected override void HandleAngleFoldOutViewVisible(object body)
        {
        }
    }
}
