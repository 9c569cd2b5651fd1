/*
 * Mediator for a completion popup that plays a Spine effect and hides itself when the window's t0
 * transition reaches its ani_end hook. OnRegister picks the effect prefab from an optional first
 * bool argument, disposes the effect from any earlier registration, and loads the new one. The
 * load callback sets isLoadFinish and plays the animation once on track 0.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using Scripts.Hotfix;
using Scripts.Application;
using Newtonsoft.Json.Linq;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupExamPaperFinish.Exam", 0)]
    public class PopupExamPaperFinish : VeryMediator
    {
        override public string MediatorName { get => "PopupExamPaperFinish"; }

        private VeryFS.Framework.Runtime.PopupWindow Window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;

        GLoader3D mEffectLoader;
        protected VeryFS.Framework.Utility.UISpineLoader mEFfectSpine;

        private Transition mTransition;

        private bool isLoadFinish = false;
        public override void OnCreate()
        {
            mEffectLoader = Window.contentPane.GetChild("EffectLoader").asLoader3D;

            mTransition = Window.contentPane.GetTransition("t0");
            mTransition.SetHook("ani_end", () =>
            {
                Window.Hide();
            });
        }
        public override void OnRegister(object[] args)
        {
            // With no arguments, noPay stays false and the ribbon effect is used.
            bool noPay = false;
            if (args.Length != 0)
                (noPay) = (bool)args[0];
            AppProxy mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool isExam = mAppProxy.GetLearningUnit().unitType == UnitTypeDefine.Assessment;
            string name = noPay ? "prefab/eff_complete_ide.prefab" : "prefab/eff_ribbon.prefab";

            // Disposing the earlier effect keeps repeated registrations from stacking several
            // loaded effects in one loader.
            mEFfectSpine?.Dispose();
            mEFfectSpine = VeryFS.Framework.Utility.UISpineLoader.LoadSpine(mEffectLoader, name, 1f, (go) =>
            {
                isLoadFinish = true;
                PlayAnim();
            });
        }

        void PlayAnim()
        {
            // Skips playing until the load callback has marked the effect as loaded.
            if (isLoadFinish)
            {
                // Clearing the track first makes the one-shot animation restart from its
                // beginning, not continue from an earlier state.
                mEFfectSpine.SkeletonAnimation.AnimationState.ClearTrack(0);
                mEFfectSpine.SkeletonAnimation.AnimationState.SetAnimation(0, "animation", false);
            }
        }
    }
}
