/*
 * Mediator for the exam result popup. OnCreate caches the named children and controllers, links
 * review, finish and retry to results 0, 1 and 2, and wires the gold tip button. OnRegister reads
 * score, right count, wrong count, seconds and an optional gold count from args, reports them
 * through the learning proxy, fills the labels, selects the score level, and starts the matching
 * spine animations through virtual methods that subclasses may replace. When the current learning
 * unit enables screenshots, it also captures the screen after the frame renders, uploads it as
 * JPEG, and appends the returned URL to the course proxy's snapshot list. OnRemove disposes
 * whichever spines are alive.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using System;
using Dravilix.Morton3D.Player;
using AudioModule = VeryFS.Framework.Runtime.AudioModule;
using Hetu.IDE;
using LitJson;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupExamResult.Morton")]
    public class PopupMortonExamResultMediator : VeryMediator
    {
        private GTextField score;
        private GTextField cost;
        private GTextField rightNum;
        private GTextField wrongNum;
        private GTextField goldNum;
        private Controller scoreLevel;
        private Controller haveGoldCtrl;
        private GLoader3D caidaiLoader, dravilixLoader;
        /// <summary>
        /// Spine instances owned by this mediator; each is disposed before it is replaced and again
        /// in OnRemove.
        /// </summary>
        private UISpineLoader caidaiSpine, dravilixChenggongSpine, dravilixShibaiSpine;

        private GComponent goldBubble;
        private GComponent goldBtnTip;
        private AppProxy _appProxy;
        public override string MediatorName => "PopupMortonExamResultMediator";
        /// <summary>
        /// Protected so subclasses can read contentPane from the same window.
        /// </summary>
        protected PopupWindow Window => ViewComponent as PopupWindow;
        private static readonly string[] notificationInterests = new string[] {
        };
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.LinkButtonResult("btnReview", 0);
            Window.LinkButtonResult("btnFinish", 1);
            Window.LinkButtonResult("btnTestAgain", 2);
            score = Window.contentPane.GetChild("score").asTextField;
            cost = Window.contentPane.GetChild("cost").asTextField;
            rightNum = Window.contentPane.GetChild("rightNum").asTextField;
            wrongNum = Window.contentPane.GetChild("wrongNum").asTextField;
            // goldNum, caidai, dravilix, btnGoldTip, goldBubble and haveGold are optional in the
            // layout. The other named children must exist, or the accessors below throw.
            goldNum = Window.contentPane.GetChild("goldNum")?.asTextField;
            scoreLevel = Window.contentPane.GetController("score");
            caidaiLoader = Window.contentPane.GetChild("caidai")?.asLoader3D;
            dravilixLoader = Window.contentPane.GetChild("dravilix")?.asLoader3D;
            haveGoldCtrl = Window.contentPane.GetController("haveGold");
            goldBtnTip = Window.contentPane.GetChild("btnGoldTip")?.asButton;
            // The click handler is added only when btnGoldTip exists.
            goldBtnTip?.onClick.Add(OnClickBtnGoldTip);
            goldBubble = Window.contentPane.GetChild("goldBubble")?.asCom;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            // With null or fewer than four args, the labels, tracking and animations are skipped,
            // but the screenshot check below still runs.
            if (args != null && args.Length >= 4)
            {
                // Each entry is unboxed directly, so it must be a boxed int; any other type throws
                // InvalidCastException.
                int totalScore = (int)args[0];
                var rightNumber = (int)args[1];
                var wrongNumber = (int)args[2];
                var costTime = (int)args[3];
                //发送测试结果埋点
                CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                // Sends the four values as one bracketed string, e.g. "[85,17,3,125]".
                courseProxy?.LearningProxy.TrackMortonTestFinishEvent($"[{totalScore},{rightNumber},{wrongNumber},{costTime}]");
                // -1 means no gold count was passed; it selects the haveGold "false" page.
                int calculusCount = -1;
                if (args.Length > 4)
                    calculusCount = (int)args[4];
                haveGoldCtrl?.SetSelectedPage(calculusCount >= 0 ? "true" : "false");
                score.text = totalScore.ToString();
                rightNum.text = string.Format("{0}道", rightNumber);
                wrongNum.text = string.Format("{0}道", wrongNumber);
                if (goldNum != null)
                    goldNum.text = string.Format("{0}个", calculusCount * rightNumber);
                // Fills the "count" template variable in the bubble's title; the bubble must
                // contain a "title" text child.
                goldBubble?.GetChild("title").asTextField.SetVar("count", calculusCount.ToString()).FlushVars();

                if (costTime < 60)
                {
                    cost.text = string.Format("{0}秒", costTime);
                }
                else
                {
                    // Splits the seconds into minutes and remainder: 125 becomes 2分5秒, while 45
                    // takes the branch above and shows 45秒.
                    cost.text = string.Format("{0}分{1}秒", costTime / 60, costTime % 60);
                }
                // Boundaries: 59 selects index 2, 60 through 99 select index 1, and exactly 100 or
                // more selects index 0, which also plays a sound and loads the caidai spine.
                if (totalScore < 60)
                {
                    scoreLevel.selectedIndex = 2; //失败
                    LoadDravilixShibai();
                }
                else if (totalScore < 100)
                {
                    scoreLevel.selectedIndex = 1; //合格
                    LoadDravilixChenggong();
                }
                else
                {
                    scoreLevel.selectedIndex = 0; //满分
                    AudioModule.PlaySound("audio/manfen.mp3", AudioChannel.Voice);
                    LoadCaidai();
                    LoadDravilixChenggong();
                }
            }
            
            // _appProxy comes from OnCreate, so OnCreate must run before OnRegister.
            if (_appProxy.GetLearningUnitDetailItem() != null && _appProxy.GetLearningUnitDetailItem().screenshotEnabled)
            {
                CaptureGeneScreen();
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            DestroySpine();
        }

        /// <summary>
        /// async void runs fire-and-forget: OnRegister returns before the capture and upload
        /// finish.
        /// </summary>
        private async void CaptureGeneScreen()
        {
            //该帧渲染结束之后
            await new WaitForEndOfFrame().AsTask();
            Texture2D capturedTex = null;
            try
            {
                // iPhone always uses Unity's capture; other platforms use
                // TextureUtil.ScreenCapture only on devices flagged as low-memory.
                if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    capturedTex = ScreenCapture.CaptureScreenshotAsTexture();
                }
                else
                {
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        capturedTex = TextureUtil.ScreenCapture();
                    }
                    else
                    {
                        capturedTex = ScreenCapture.CaptureScreenshotAsTexture();
                    }
                }
            }
            catch (Exception e)
            {
                // A failed capture is logged and leaves capturedTex null, which skips the upload
                // below.
                Log.Error($"{MediatorName} CaptureGeneScreen failed:{e}");
            }

            CourseProxy _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (capturedTex != null && _courseProxy != null)
            {
                // The snapshot is recorded only after the upload returns its URL.
                string captureUrl = await _courseProxy.LearningProxy.UploadFile(".jpg", capturedTex.EncodeToJPG());
                long timeStamp = TimeUtil.GetTimestampMillisecond();

                // Each record pairs the upload time in milliseconds with the URL and a fixed type
                // tag.
                JsonData jsonData = new JsonData();
                jsonData["timeStamp"] = timeStamp;
                jsonData["url"] = captureUrl;
                jsonData["type"] = "coding_morton_test_finish_score";
                _courseProxy.geneScreenSnapshots.Add(jsonData);
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }


        #region 帷幕动画相关
        protected virtual void LoadCaidai()
        {
            // Disposing the previous instance first keeps repeated calls from stacking spines in
            // the loader.
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            caidaiSpine = UISpineLoader.LoadSpine(caidaiLoader, "prefab/eff_caidai.prefab", 1f, null);
        }

        /// <summary>
        /// The success and failure animations share dravilixLoader, so both are disposed before
        /// either one loads.
        /// </summary>
        protected virtual void LoadDravilixChenggong()
        {
            if (dravilixChenggongSpine != null)
            {
                dravilixChenggongSpine.Dispose();
                dravilixChenggongSpine = null;
            }
            if (dravilixShibaiSpine != null)
            {
                dravilixShibaiSpine.Dispose();
                dravilixShibaiSpine = null;
            }
            dravilixChenggongSpine = UISpineLoader.LoadSpine(dravilixLoader, "prefab/eff_chenggong.prefab", 1f, null);
        }

        protected virtual void LoadDravilixShibai()
        {
            if (dravilixChenggongSpine != null)
            {
                dravilixChenggongSpine.Dispose();
                dravilixChenggongSpine = null;
            }
            if (dravilixShibaiSpine != null)
            {
                dravilixShibaiSpine.Dispose();
                dravilixShibaiSpine = null;
            }
            dravilixShibaiSpine = UISpineLoader.LoadSpine(dravilixLoader, "prefab/eff_shibai.prefab", 1f, null);
        }
        #endregion

        /// <summary>
        /// Clears each field after disposing it, so a second call does nothing.
        /// </summary>
        private void DestroySpine()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            if (dravilixChenggongSpine != null)
            {
                dravilixChenggongSpine.Dispose();
                dravilixChenggongSpine = null;
            }
            if (dravilixShibaiSpine != null)
            {
                dravilixShibaiSpine.Dispose();
                dravilixShibaiSpine = null;
            }
        }

        private void OnClickBtnGoldTip()
        {
            // goldBubble is made visible, then shown as a popup anchored above the tip button; a
            // tip button without a bubble reaches here with goldBubble null.
            goldBubble.visible = true;
            GRoot.inst.ShowPopup(goldBubble, goldBtnTip, PopupDirection.Up);
        }
    }
}
