/*
 * Shows a full-screen gold reward popup whose content is picked from a JSON payload passed at
 * registration. OnCreate caches the page controller and the sub-components once. OnRegister then
 * selects a page, fills and animates the coin count, and hides the window. It hides either when a
 * transition ends or after a fixed delay followed by optional caller-supplied async steps. While
 * on stage the window listens for other popups showing and pulls itself back to the front, and
 * leave-question or scene-change notifications close it early.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using System;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupGoldReward.QuestionGold")]
    public class PopupGoldRewardMediator : VeryMediator
    {
        public const string Name = "PopupGoldRewardMediator";
        /// <summary>
        /// Both notifications are handled the same way in HandleNotification: the window is hidden
        /// wherever it is in its flow.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]{"EVENT_LEAVE_QUESTION", "EVENT_CHANGE_SCENE"};

        #region ========== Override ==========
        public override string MediatorName => Name;
        PopupWindow Window => ViewComponent as PopupWindow;
        Controller _pageCtrl;
        GComponent _attendCom;
        GComponent _questionGoldRoot;
        GComponent _onceCom;
        GComponent _completeCom;
        GComponent _receivedCom;
        GComponent _allCorrectAtOnceCom;
        /// <summary>
        /// Optional awaitable passed as args[1]; it is awaited just before the question page hides,
        /// so the caller can hold the popup open.
        /// </summary>
        Func<FSTask> _delayHideFunc;
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) =>
            {
            };
            Window.MakeFullScreen();

            // The 'page' controller switches between the attendance and question layouts;
            // OnRegister drives it from the payload's page value.
            _pageCtrl = Window.contentPane.GetController("page");

            _attendCom = Window.contentPane.GetChild("attendGold").asCom;

            _questionGoldRoot = Window.contentPane.GetChild("questionGold").asCom;
            _onceCom = _questionGoldRoot.GetChild("once").asCom;
            _completeCom = _questionGoldRoot.GetChild("complete").asCom;
            _receivedCom = _questionGoldRoot.GetChild("received").asCom;
            _allCorrectAtOnceCom = _questionGoldRoot.GetChild("allCorrectAtOnce").asCom;

        }

        /// <summary>
        /// Expected args: args[0] is a JsonData with page, coinNum and optional numAnim, isFunC,
        /// isDouble, received, isFirstTry and isAllCorrectAtOnce; args[1] and args[2] are optional
        /// Func&lt;FSTask&gt; callbacks. Being async void, nothing awaits this method, so every
        /// failure inside the try, including after an await, is logged and the window hidden rather
        /// than propagated.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            // Subscription to popup-show events is deferred until the window is on stage; see
            // OnAddedToStage.
            Window.onAddedToStage.Add(OnAddedToStage);
            try
            {
                // Both callbacks are cleared first so a registration that omits them does not
                // reuse ones left from a previous show.
                _goldNumberAction = null;
                _delayHideFunc = null;
                JsonData goldParam = args[0] as JsonData;
                if (args.Length > 1)
                {
                    _delayHideFunc = args[1] as Func<FSTask>;
                }
                string page = goldParam.ReadString("page");
                int coinNum = goldParam.ReadInt("coinNum");
                // numAnim defaults to true; when false the question page shows the final number
                // without counting up.
                bool numAnim = goldParam.ReadBool("numAnim", true);
                _pageCtrl.SetSelectedPage(page);
                if (args.Length > 2)
                {
                    _goldNumberAction = args[2] as Func<FSTask>;
                }

                Controller answerTypeCtrl = _questionGoldRoot.GetController("answerType");
                // Resetting answerType to 'none' keeps a previous question sub-page from showing
                // on the attendance path or before a branch below picks one.
                answerTypeCtrl.SetSelectedPage("none");
                if (page == "attendClass")
                {
                    bool isFunC = goldParam.ReadBool("isFunC", false);
                    _attendCom.GetController("theme").SetSelectedPage(isFunC ? "black" : "green");
                    bool isDouble = goldParam.ReadBool("isDouble", false);
                    _attendCom.GetController("type").SetSelectedPage(isDouble ? "double" : "single");
                    var cntLabel = _attendCom.GetChild("cnt").asTextField;
                    // Counts the label from 0 up to coinNum in the '+{0}' format, so coinNum 20
                    // ends as '+20'.
                    UIUtil.PlayNumberChangeAnim(cntLabel, "+{0}", (int)0, coinNum, 15,null, () =>
                    {
                    });
                    // On this page the window closes as soon as the moveIn transition completes;
                    // the callbacks from args[1] and args[2] are not awaited.
                    _attendCom.GetTransition("moveIn").Play(() =>
                    {
                        Window.Hide();
                    });
                }
                else if (page == "question")
                {
                    bool received = goldParam.ReadBool("received", false);
                    bool isFirstTry = goldParam.ReadBool("isFirstTry", false);
                    bool isAllCorrectAtOnce = goldParam.ReadBool("isAllCorrectAtOnce", false);
                    GTextField coinCntLabel = null;
                    Transition moveInTrans = null;
                    // Branch order sets priority: no coins wins over received, which wins over
                    // first try, then all-correct. For example, coinNum 10 with isFirstTry and
                    // isAllCorrectAtOnce both true selects 'once'. The first two branches leave
                    // the label and transition null, so no count is shown.
                    if (coinNum <= 0)
                    {
                        answerTypeCtrl.SetSelectedPage("completeNoCoin");
                    }
                    else if (received)
                    {
                        answerTypeCtrl.SetSelectedPage("received");
                    }
                    else if (isFirstTry)
                    {
                        answerTypeCtrl.SetSelectedPage("once");
                        coinCntLabel = _onceCom.GetChild("cnt").asTextField;
                        moveInTrans = _onceCom.GetTransition("moveIn");
                    }
                    else if (isAllCorrectAtOnce)
                    {
                        answerTypeCtrl.SetSelectedPage("allCorrectAtOnce");
                        coinCntLabel = _allCorrectAtOnceCom.GetChild("cnt").asTextField;
                        moveInTrans = _allCorrectAtOnceCom.GetTransition("moveIn");
                    }
                    else
                    {
                        answerTypeCtrl.SetSelectedPage("complete");
                        coinCntLabel = _completeCom.GetChild("cnt").asTextField;
                        moveInTrans = _completeCom.GetTransition("moveIn");
                    }

                    if (coinCntLabel != null)
                    {
                        _coinCntLabel = coinCntLabel;
                        // The final value is written immediately so the label is correct even if
                        // the hook never fires or numAnim is false.
                        coinCntLabel.text = coinNum.ToString();
                        // The count-up starts only when the moveIn transition reaches its
                        // 'numberIncrease' hook, and it restarts from 0.
                        moveInTrans?.SetHook("numberIncrease", () =>
                        {
                            if (numAnim)
                            {
                                UIUtil.PlayNumberChangeAnim(coinCntLabel, "+{0}", (int)0, coinNum, 30, null, () =>
                                {
                                    // The coin sound is gated to callbacks on frames whose count
                                    // is a multiple of 3, which limits how often it plays.
                                    if(Time.frameCount % 3 == 0){
                                        AudioModule.PlaySound("audio/goldReward/gold.mp3");
                                    }
                                });
                            }
                        });
                    }
                    // The question page stays up for this fixed delay, then runs the gold-number
                    // callback and the delay-hide callback in that order, each awaited before
                    // hiding.
                    await FSTask.Delay(2500);
                    if (_goldNumberAction != null)
                    {
                        await _goldNumberAction();
                    }

                    if (_delayHideFunc != null)
                    {
                        await _delayHideFunc();
                    }
                    
                    Window.Hide();
                }
                else if (page == "combo")
                {
                }
                else
                {
                    // Unknown page values are logged and the window is closed immediately.
                    Debug.LogError($"{MediatorName} page is error : {page} ");
                    Window.Hide();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{MediatorName} exception: {e}");
                Window.Hide();
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            // Removes both subscriptions added while on stage so a removed mediator stops reacting
            // to other popups.
            Window.onAddedToStage.Remove(OnAddedToStage);
            UIPopup.OnPopupShow -= HandlePopupShow;
        }

        /// <summary>
        /// Runs when any UIPopup shows; if this window sits directly under GRoot it is moved back
        /// to the top so a later popup cannot cover the reward.
        /// </summary>
        void HandlePopupShow(UIPopup popup, bool isShow)
        {
            if (isShow && ViewComponent.parent == GRoot.inst)
            {
                Window.BringToFront();
            }
        }

        void OnAddedToStage()
        {
            // Removing before adding keeps exactly one subscription even when the window is added
            // to the stage several times.
            UIPopup.OnPopupShow -= HandlePopupShow;
            UIPopup.OnPopupShow += HandlePopupShow;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVENT_LEAVE_QUESTION":
                case "EVENT_CHANGE_SCENE":
                    Window.Hide();
                    break;
            }
        }
        #endregion
        Func<FSTask> _goldNumberAction = null;
        /// <summary>
        /// Set only on the question path when a count label is chosen; other paths leave the last
        /// value in place, and it is null until the first such show. GetGoldLabel returns it so
        /// other code can locate the label.
        /// </summary>
        GTextField _coinCntLabel = null;
        public GTextField GetGoldLabel(){
            return _coinCntLabel;
        }
    }

}
