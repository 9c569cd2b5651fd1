/*
 * Runs a full-screen unlock popup: on register it hides its content, then loads, instantiates and
 * sizes an animation prefab and shows the guide achievement's image. After a fixed delay it
 * reveals the title, frame, image and buttons. At the same time it loads and plays a background
 * track and a voice clip. Close marks the achievement guide finished and Go navigates to the main
 * view, and both then hide the popup. OnRemove destroys the animation instance, stops both sounds
 * and unloads their clips.
 */
using UnityEngine;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 解锁成就弹窗
    /// </summary>
    [View("PopupUnlockNewAchievement.Main")]
    public class PopupUnlockNewAchievementMediator : VeryMediator
    {
        private AppProxy _appProxy;

        private GButton _btnGo;
        private GButton _btnClose;

        GObject title;
        GObject frame;
        GLoader image;
        GLoader3D spineLoader;

        /// <summary>
        /// Cached across registrations, so the prefab is loaded only the first time.
        /// </summary>
        GameObject spinePrefab;
        GameObject spine;

        private const string achievementGuideAudio = "audio/achievement_guide_1.mp3";
        private const string achievementGuideBgmAudio = "audio/achievement_guide_bgm_1.mp3";

        public override string MediatorName => "PopupUnlockNewAchievementMediator";

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;

            // All widgets live inside the view's first child, not the view itself.
            GComponent viewCom = base.ViewComponent.GetChildAt(0).asCom;

            var popupWindow = (ViewComponent as PopupWindow);
            // Assigns a callback that does nothing in place of any show animation.
            popupWindow.onShowAnimation = (PopupWindow pop) =>{ };

            _btnClose = viewCom.GetChild("btnClose").asButton;
            _btnClose.onClick.Add(OnClickClose);

            _btnGo = viewCom.GetChild("btnGo").asButton;
            _btnGo.onClick.Add(OnClickBtnGo);
            
            title = viewCom.GetChild("title");
            frame = viewCom.GetChild("frame");
            image = viewCom.GetChild("image").asLoader;
            spineLoader = viewCom.GetChild("spine").asLoader3D;
        }

        public override void OnRegister(params object[] args)
        {
            // Everything stays hidden until InitSpine finishes its delay.
            title.visible = false;
            frame.visible = false;
            image.visible = false;
            _btnClose.visible = false;
            _btnGo.visible = false;

            // Neither async call is awaited, so the animation setup and the audio loading run at
            // the same time.
            InitSpine();

            PlayGuideSound();
        }

        public override void OnRemove()
        {
            DestroySpine();

            StopGuideSound();
        }

        static readonly string[] notificationInterests = new string[0];
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }

        private void OnClickClose()
        {
            // Only Close finishes the guide; Go navigates away without doing so.
            _appProxy.FinishAchievementGuide();
            (ViewComponent as PopupWindow).Hide();
        }

        private void OnClickBtnGo(EventContext context)
        {
            Facade.NavigateView("Main.Main");
            (ViewComponent as PopupWindow).Hide();
        }

        private async void InitSpine()
        {
            // Without the loader nothing is revealed and the buttons stay hidden.
            if (spineLoader == null) return;

            if (spinePrefab == null)
            {
                var loader = AssetLoader.StartLoad("prefab/jiesuoxinchengjiu.prefab", null);
                spinePrefab = await loader.WaitForCompletion() as GameObject;
            }

            // The image is shown only when the guide achievement id resolves to an achievement.
            var achi = _appProxy.GetAchievement(_appProxy.GetAchievementGuideId());
            if (achi != null)
            {
                await achi.LoadImage();
                image.texture = new NTexture(achi.image);
            }

            if (spinePrefab != null)
            {
                spine = GameObject.Instantiate(spinePrefab);
                StageCamera sc = StageCamera.main.GetComponent<StageCamera>();
                //spine .安卓平台自适应
                MeshRenderer skRenderer = spine.GetComponent<MeshRenderer>();
                Vector3 size = skRenderer.bounds.size;
                size /= sc.unitsPerPixel;
                // Scales the animation to 30 % of the view width; with a view 1920 wide and an
                // animation 800 px wide, localScale is 0.72.
                float localScale = ViewComponent.size.x * 0.3f / size.x;
                size = (size * localScale) / UIContentScaler.scaleFactor;
                Vector3 scale = GRoot.inst.displayObject.cachedTransform.parent.lossyScale;
                spine.transform.localScale = new Vector3(localScale / scale.x, localScale / scale.y, 1);

                spineLoader.SetWrapTarget(spine, true, (int)size.x, (int)size.y);

                // The 2.8 s pause happens only when the prefab loaded; otherwise the content
                // appears at once.
                await FSTask.Delay(2800);
            }

            //显示界面
            title.visible = true;
            frame.visible = true;
            image.visible = true;
            //没有新手引导的话可以关闭
            if (_appProxy.NeedShowForceGuide())
            {
                // While a forced guide is pending only Go is offered, so the popup can be left
                // only by navigating.
                _btnClose.visible = false;
            }
            else
            {
                _btnClose.visible = true;
            }
            _btnGo.visible = true;
        }
        private void DestroySpine()
        {
            if (spine != null)
            {
                GameObject.Destroy(spine);
                spine = null;
            }
        }

        private ISoundInstance achievementGuideSound = null;
        private ISoundInstance achievementGuideBgmSound = null;

        private async void PlayGuideSound()
        {
            // Both clips finish loading before either plays, so the music and the voice start
            // together on separate channels.
            await AudioModule.LoadSound(achievementGuideAudio);
            await AudioModule.LoadSound(achievementGuideBgmAudio);
            achievementGuideBgmSound = AudioModule.PlaySound(achievementGuideBgmAudio, AudioChannel.BGM);
            achievementGuideSound = AudioModule.PlaySound(achievementGuideAudio, AudioChannel.Voice);
        }
        private void StopGuideSound()
        {
            if (achievementGuideSound != null)
            {
                achievementGuideSound.Stop();
                achievementGuideSound = null;
            }
            if (achievementGuideBgmSound != null)
            {
                achievementGuideBgmSound.Stop();
                achievementGuideBgmSound = null;
            }
            
            // Clips are unloaded after their instances are stopped.
            AudioModule.UnloadSound(achievementGuideAudio);
            AudioModule.UnloadSound(achievementGuideBgmAudio);
        }
    }
}
