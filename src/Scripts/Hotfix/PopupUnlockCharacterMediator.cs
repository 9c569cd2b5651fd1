/*
 * Shows a full-screen popup for an unlocked item: it fills in the item's name and picture from the
 * arguments, loads a Spine prefab into a 3D loader, and when the prefab arrives plays a sound and
 * an intro animation that then loops. OnRegister sets the image and the autoClose flag, the Spine
 * load callback starts PlaySpineAnimation, and that method reveals the hidden image 700 ms later
 * with two fade transitions. In autoClose mode there is no OK button and the popup hides itself
 * after another 5 seconds and sends a guide-step notification; otherwise the OK button hides it.
 * OnRemove stops the fade, disposes the Spine loader and clears the animation track.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupUnlockCharacter.Morton")]
    public class PopupUnlockCharacterMediator : VeryMediator
    {
        /// <summary>
        /// The same path is used to load the sound and then to play it in PlaySpineAnimation.
        /// </summary>
        private const string UNLOCK_AUDIO_NAME = "audio/unlock_character.mp3";
        private GButton mBtnOk;
        private GLoader3D m3dLoader;
        private GLoader mImageLoader;
        private GLoader mShadowLoader;
        private SkeletonAnimation mUnlockSpineAnim;
        private UISpineLoader mSpineLoader;
        private GTextField mName;
        Transition fadeInTransition;
        Transition shadowFadeOutTransition;
        /// <summary>
        /// Set from the second registration argument; when true the OK button is hidden, the shadow
        /// is shown, and PlaySpineAnimation hides the popup by itself after a delay.
        /// </summary>
        bool autoClose;
        public override string MediatorName { get { return "PopupUnlockCharacterMediator"; } }

        private PopupWindow window { get { return ViewComponent as PopupWindow; } }

        public override void OnCreate()
        {
            mBtnOk = window.contentPane.GetChild("btn_ok").asButton;
            m3dLoader = window.contentPane.GetChild("3dloader").asLoader3D;
            mImageLoader = window.contentPane.GetChild("image").asLoader;
            mShadowLoader = window.contentPane.GetChild("shadow").asLoader;
            mName = window.contentPane.GetChild("name").asTextField;
            fadeInTransition = window.contentPane.GetTransition("image_fadein");
            shadowFadeOutTransition = window.contentPane.GetTransition("shadow_fadeout");

            mBtnOk.onClick.Set(OnConfrim);
            // Fills the screen, and the show-animation hook assigned below does nothing.
            this.ViewComponent.MakeFullScreen();
            (ViewComponent as PopupWindow).onShowAnimation = (pop) =>
            {
            };
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Arguments are read only when at least three are given: [0] the item data, [1] the
            // autoClose flag, [2] an optional texture; with fewer, the text and image are left
            // untouched and only the Spine animation runs.
            if (args != null && args.Length > 2)
            {
                var data = args[0] as IDEGUI.Data.ProductInfo;
                // For an item named "Robot" the label reads "-- Robot --".
                mName.text = "-- " + data.name + " --";
                autoClose = (bool)args[1];
                mBtnOk.visible = !autoClose;
                mShadowLoader.visible = autoClose;

                // The picture stays hidden until PlaySpineAnimation reveals it 700 ms into the
                // animation.
                mImageLoader.visible = false;
                if (autoClose)
                {
                    mImageLoader.url = "ui://yd98oe7wxd79opbbxx";
                }
                else
                {
                    // A texture handed in by the caller is used directly; when it is null the
                    // picture is fetched from the asset host by the item's md5.
                    Texture2D tex = args[2] as Texture2D;


                    if (tex != null)
                    {
                        mImageLoader.texture = new FairyGUI.NTexture(tex);
                    }
                    else
                    {
                        string smallImageUrl = ScratchIDEProxy.DataManagerInstance().IDEData.AssetHost + "/internalapi/asset/" + data.md5 + "/get/";
                        mImageLoader.url = smallImageUrl;
                    }
                }
            }

            // The callback runs once the prefab is loaded; the returned loader is kept so OnRemove
            // can dispose it.
            mSpineLoader = UISpineLoader.LoadSpine(m3dLoader, "prefab/jiesuo.prefab", 1f, (GameObject spine) =>
            {
                mUnlockSpineAnim = spine?.GetComponent<SkeletonAnimation>();
                PlaySpineAnimation();
            });
        }

        /// <summary>
        /// Waits for the sound to load before playing it, then starts the one-shot intro whose
        /// Complete handler switches track 0 to the looping animation, and after 700 ms shows the
        /// picture and plays both fades.
        /// </summary>
        async FSTask PlaySpineAnimation()
        {
            await AudioModule.LoadSound(UNLOCK_AUDIO_NAME);

            AudioModule.PlaySound(UNLOCK_AUDIO_NAME);

            // Clearing track 0 first makes the intro start from its first frame even if something
            // was already playing there.
            mUnlockSpineAnim.AnimationState.ClearTrack(0);
            mUnlockSpineAnim.AnimationState.SetAnimation(0, "jiesuodonghua", false).Complete += (Spine.TrackEntry d) =>
            {
                mUnlockSpineAnim.AnimationState.SetAnimation(0, "jiesuodonghua-xunhuan", true);
            };

            await FSTask.Delay(700);

            mImageLoader.visible = true;
            fadeInTransition.Play();
            shadowFadeOutTransition.Play();

            fadeInTransition.SetHook("complete", () =>
            {
            });

            // In autoClose mode the popup stays about 5.7 s after the sound loads: 700 ms before
            // the picture shows plus 5000 ms here.
            if (autoClose)
            {
                await FSTask.Delay(5000);
                window.Hide();

                // Sent only after hiding, so the guide moves on to its third material step once
                // the popup is gone.
                SendNotification("EVT_MATERIAL_GUIDE", new object[] { IDEGUI.Data.DataIDE.IDEGuideStep.MATERIAL_GUIDE_STEP_3 });
            }
        }

        private void OnConfrim()
        {
            window.Hide();
        }

        /// <summary>
        /// Stops the fade before the base removal, then frees the Spine loader and clears track 0
        /// so the looping animation stops.
        /// </summary>
        public override void OnRemove()
        {
            fadeInTransition.Stop();
            base.OnRemove();
            mSpineLoader?.Dispose();
            if (mUnlockSpineAnim != null)
            {
                mUnlockSpineAnim.AnimationState.ClearTrack(0);
            }
        }
    }
}
