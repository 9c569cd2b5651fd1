/*
 * Shows a lamp button for the low-age style that appears when a prompt is triggered, switches
 * between the "unReaded" and "readed" pages of its "state" controller, and plays timed hint
 * animations. The constructor subscribes to prompt triggers, to clicks and to the per-frame
 * update. Dispose removes all three subscriptions. OnUpdate counts how long the hand and spread
 * loops have run and stops them after TipAnimDuration seconds. A click opens a popup that is given
 * the owning PromptTipsView and the button's centre, then marks every triggered prompt as read.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    //少儿模式按钮动效
    public class ButtonLampTip
    {
        /// <summary>
        /// Seconds a looping hint runs before OnUpdate stops it. The check uses &gt;, so at 60 fps
        /// a loop stops on the first frame after 3 s have passed.
        /// </summary>
        private float TipAnimDuration = 3f;
        private GComponent _view;
        private Controller _stateCtrl;
        private AppProxy _appProxy;
        /// <summary>
        /// Timers are reset whenever their loop starts. The flags below tell OnUpdate which timers
        /// to advance.
        /// </summary>
        private float _spreadTimer = 0f;
        private float _handTimer = 0f;
        private bool _handOn = false;
        private bool _spreadOn = false;
        /// <summary>
        /// Assigned by PromptTipsView.SetLowAgeStyle after construction, and handed to the popup
        /// window on click.
        /// </summary>
        public PromptTipsView promptTipsView;
        public ButtonLampTip(GComponent view)
        {
            _view = view;
            _stateCtrl = _view.GetController("state");
            // The button stays hidden until the first trigger, and OnUpdate does nothing while it
            // is hidden.
            _view.visible = false;
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            PromptData pd = _appProxy.PromptDatas;
            if (pd != null)
            {
                pd.onPromptTriggered += OnPromptTriggered;
            }
            _view.onClick.Add(OnClick);
            AppModule.onUpdate += OnUpdate;
        }

        public void Dispose()
        {
            StopAllAnims();
            AppModule.onUpdate -= OnUpdate;
            _view.onClick.Remove(OnClick);
            PromptData pd = _appProxy.PromptDatas;
            if (pd != null)
            {
                pd.onPromptTriggered -= OnPromptTriggered;
            }
        }

        private void OnPromptTriggered(Prompt prompt)
        {
            AudioUtil.PlaySound("audio/tips.mp3");
            // The first trigger slides the button in. Later triggers only re-enter the unread
            // state with the prompt's animation flag.
            if (!_view.visible)
            {
                SlideIn(prompt.tipAnim);
            }
            else
            {
                ChangeToUnreadState(prompt.tipAnim);
            }
        }
        
        private void OnUpdate()
        {
            if (!_view.visible)
            {
                return;
            }

            if (_handOn)
            {
                _handTimer += Time.deltaTime;
                // Only the hand loop stops here. The spread loop keeps running on its own timer.
                if (_handTimer > TipAnimDuration)
                {
                    _view.GetTransition("handClick").Stop();
                    _handOn = false;
                }
            }
            if (_spreadOn)
            {
                _spreadTimer += Time.deltaTime;
                if (_spreadTimer > TipAnimDuration)
                {
                    // When the spread expires, every transition stops, including the hand, and the
                    // button returns to unread without animation.
                    _spreadOn = false;
                    StopAllAnims();
                    ChangeToUnreadState(false);
                }
            }
        }

        private void OnClick()
        {
            // The button's centre is converted to root coordinates so the popup can anchor to it.
            Vector2 point = new Vector2(_view.width / 2, _view.height / 2);
            Vector2 rootPoint = _view.LocalToRoot(point, GRoot.inst);
            VeryFacade.Instance.ShowWindowAsync("PopupLowAgePromptTip.Morton", new object[]{ promptTipsView, rootPoint });
            ChangeToReadedState();
            // Skipped when PromptDatas is null. The read state has already been shown either way.
            _appProxy.PromptDatas?.ReadAllTriggered();
        }

        private void StopAllAnims()
        {
            List<Transition> transitionList = _view.Transitions;
            foreach (Transition trans in transitionList)
            {
                trans.Stop();
            }
        }

        public void ChangeToReadedState()
        {
            _view.visible = true;
            // Clearing both flags stops OnUpdate from advancing the timers after the animations
            // are stopped.
            _handOn = false;
            _spreadOn = false;
            StopAllAnims();
            _stateCtrl.SetSelectedPage("readed");
        }

        public void ChangeToUnreadState(bool anim)
        {
            _view.visible = true;
            _stateCtrl.SetSelectedPage("unReaded");
            if (anim)
            {
                // The hand tutorial plays only while the pref is absent, and setting it to 1 here
                // makes later calls play only the spread loop. The timers are reset inside the
                // fade-in callback, so the 3 s count starts when the loops start.
                bool tutorialPlayed = _appProxy.HasPromptTipPref();
                if (!tutorialPlayed)
                {
                    _appProxy.SetPromptTipTutorialPref(1);
                    _view.GetTransition("handFadeIn").Play(1, 0.15f, () =>
                    {
                        _handOn = _spreadOn = true;
                        _handTimer = 0f;
                        _spreadTimer = 0f;
                        _view.GetTransition("handClick").Play(-1, 0.3f, null);
                        _view.GetTransition("spread").Play(-1, 0.3f, null);
                    });
                }
                else
                {
                    _spreadOn = true;
                    _spreadTimer = 0f;
                    _handTimer = 0f;
                    Transition trans = _view.GetTransition("spread");
                    // A spread that is already playing is not restarted, but its timer was reset
                    // above, so it gets another 3 s.
                    if (!trans.playing)
                        trans.Play(-1, 0.15f, null);
                }
            }
        }

        private void SlideIn(bool spreadAnim)
        {
            bool tutorialPlayed = _appProxy.HasPromptTipPref();
            _view.visible = true;
            _stateCtrl.SetSelectedPage("unReaded");
            // Once the slide-in finishes, the unread state is applied with the prompt's animation
            // flag.
            _view.GetTransition("slideIn").Play(() =>
            {
                ChangeToUnreadState(spreadAnim);
            });
        }
    }
}
