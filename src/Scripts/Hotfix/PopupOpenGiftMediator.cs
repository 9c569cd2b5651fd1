/*
 * Runs the full-screen popup where a pending chat gift is opened and claimed. OnRegister takes the
 * gift, the GiftItem that opened it and an auto-open flag, and falls back to the latest gift when
 * none is given. It then either counts ten seconds down to an automatic claim or claims right
 * after the entrance transition. BgClicked sends the claim through AppProxy, and
 * HandleNotification plays the coin burst, the empty envelope, or a shrink back toward the
 * GiftItem. It acts only when a notification concerns the gift still on display. The static
 * GiftInfo lets GiftItem leave the open gift out of its count until OnRemove clears it.
 */
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using Spine.Unity;
using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupOpenGift.Main", ViewLocation.Path)]
    public class PopupOpenGiftMediator : VeryMediator
    {
        VeryFS.Framework.Runtime.PopupWindow m_Window;
        FairyGUI.GComponent content;
        FairyGUI.Controller state;
        FairyGUI.GLoader bg;
        FairyGUI.GLabel headIcon;
        FairyGUI.GTextField nameTxt;
        FairyGUI.GTextField timeTxt;
        FairyGUI.GTextField countTxt;
        FairyGUI.GButton getBtn;
        FairyGUI.GButton okBtn;
        FairyGUI.GGroup getNode;
        FairyGUI.GGroup gotNode;
        FairyGUI.GLoader3D spineNode;
        UISpineLoader giftSpine;
        SkeletonAnimation skeletonAnim;
        FairyGUI.Transition inAnim;

        AppProxy m_AppProxy;
        LiveDataChat m_Chat;
        /// <summary>
        /// The gift whose claim was last sent. HandleNotification compares it by reference with
        /// GiftInfo, so notifications for a gift no longer on display are ignored.
        /// </summary>
        GiftInfo m_GetGiftInfo;
        /// <summary>
        /// Seconds from opening until RefreshTimeTxt claims the gift on its own.
        /// </summary>
        private static int s_AutoGetGiftTime = 10;
        /// <summary>
        /// It is static so GiftItem can read it while this mediator is registered; it is reset to
        /// null on register and on remove.
        /// </summary>
        public static GiftInfo GiftInfo { get; private set; }
        private GiftItem m_GiftItem;
        private bool m_AutoOpen;
        private int m_Timer;
        private int m_Timer0;
        private int m_Timer1;
        private int m_Timer2;
        private int m_Timer3;
        /// <summary>
        /// Whole-second timestamps from TimeUtil.GetTimestampSecond. m_LastClickTime starts at 0,
        /// so the first click passes the debounce.
        /// </summary>
        private long m_OpenTime;
        private long m_LastClickTime;

        public override string MediatorName => "PopupOpenGiftMediator";

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            m_Window = ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
            // With the show animation cleared, the entrance is left to the "in" transition played
            // in OnRegister.
            m_Window.onShowAnimation = null;
            var rootFGUI = m_Window.contentPane;
            content = rootFGUI.GetChild("content").asCom;
            state = content.GetController("state");
            bg = content.GetChild("bg").asLoader;
            headIcon = content.GetChild("headIcon").asLabel;
            nameTxt = content.GetChild("nameTxt").asTextField;
            timeTxt = content.GetChild("timeTxt").asTextField;
            countTxt = content.GetChild("countTxt").asTextField;
            getBtn = content.GetChild("getBtn").asButton;
            okBtn = content.GetChild("okBtn").asButton;
            getNode = content.GetChild("getNode").asGroup;
            gotNode = content.GetChild("gotNode").asGroup;
            spineNode = content.GetChild("spineNode").asLoader3D;
            inAnim = rootFGUI.GetTransition("in");
            bg.onClick.Set(BgClicked);
            getBtn.onClick.Set(GetBtnClicked);
            okBtn.onClick.Set(OkBtnClicked);
            m_AppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The Spine effect loads through a callback, so skeletonAnim stays null until it runs;
            // every later use goes through ?. for that reason.
            giftSpine = UISpineLoader.LoadSpine(spineNode, "prefab/eff_gift_open.prefab", 1f, (spine) =>
            {
                skeletonAnim = spine.GetComponent<SkeletonAnimation>();
                // When the one-shot hongbao-jinbi animation ends, the skeleton switches to the
                // looping star/coin animation; the other two names do nothing on completion.
                skeletonAnim.AnimationState.Complete += (entry) =>
                {
                    if (entry.Animation.Name.Contains("hongbao-jinbi"))
                    {
                        skeletonAnim?.ClearState();
                        skeletonAnim?.AnimationState.SetAnimation(0, "star/coin", true);
                        skeletonAnim?.Update(0);
                    }
                    else if (entry.Animation.Name.Contains("hongbao-kong"))
                    {

                    }
                    else if (entry.Animation.Name.Contains("star/coin"))
                    {

                    }
                };
            });
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            m_Chat = LivePlayerManager.Instance.GetLiveData<LiveDataChat>(Common.MsgType.LIVE_CLASS_CHAT, true);
            // Reset first, so a gift from an earlier popup is not reused when args carry none.
            GiftInfo = null;
            if (args != null)
            {
                if (args.Length > 0)
                {
                    GiftInfo = args[0] as GiftInfo;
                }
                if (args.Length > 1)
                {
                    m_GiftItem = args[1] as GiftItem;
                }
                if (args.Length > 2)
                {
                    // A third argument must be a bool; GiftItem.Clicked passes true.
                    m_AutoOpen = (bool)args[2];
                }
            }
            if (GiftInfo == null)
            {
                GiftInfo = m_Chat.Chat.GetLastestGiftInfo();
            }
            // Touch is restored because PlayZoomAnim turns it off during its tween.
            m_Window.contentPane.touchable = true;
            RefreshView();
            // With auto-open, the claim waits until the entrance transition has finished.
            inAnim.Play(() =>
            {
                if (m_AutoOpen)
                {
                    BgClicked();
                }
            });
            // Paired with EndCaptureWebView in OnRemove.
            await UIUtil.BeginCaptureWebView(this);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            StopTimer0();
            StopTimer3();
            // ClearAll drops the remaining timers owned by this, including the one-shot timers 1
            // and 2.
            TimerSystem.Instance.ClearAll(this);
            // Clearing the static gift lets GiftItem count every pending gift again.
            GiftInfo = null;
            UIUtil.EndCaptureWebView(this);
        }

        private void RefreshView()
        {
            if (GiftInfo == null)
            {
                return;
            }
            // A refresh for a new gift drops every pending countdown, delayed reveal and
            // auto-close owned by this.
            TimerSystem.Instance.ClearAll(this);
            state.selectedIndex = 0;
            headIcon.icon = !string.IsNullOrEmpty(m_AppProxy.UserInfo.childAvatar) ? m_AppProxy.UserInfo.childAvatar : m_AppProxy.DefaultHeadIcon;
            nameTxt.text = m_AppProxy.UserInfo.nickname;
            countTxt.text = $"+{GiftInfo.count}";
            m_OpenTime = TimeUtil.GetTimestampSecond();
            // In auto-open mode no countdown runs and its text is hidden, since the claim follows
            // the entrance transition.
            timeTxt.visible = !m_AutoOpen;
            RefreshTimeTxt();
            if (!m_AutoOpen)
            {
                StartTimer0();
            }
        }

        private void RefreshTimeTxt(int times = 0)
        {
            var now = TimeUtil.GetTimestampSecond();
            // Seconds left out of 10: opened at 1000 and now at 1007 gives 3. At 1010 or later it
            // is 0 or less and BgClicked claims the gift, which also stops this loop.
            var remain = s_AutoGetGiftTime - (now - m_OpenTime);
            timeTxt.text = $"{remain}秒后自动领取";
            if (remain <= 0)
            {
                BgClicked();
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        private static readonly string[] notificationInterests =
            {
                "EVT_RECEIVE_GIFT",
                "EVT_GET_GIFT",
                "EVT_GIFT_HAS_GOT",
                "EVT_GET_GIFT_ERROR",
            };

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case "EVT_RECEIVE_GIFT":
                    {
                        // If the gift on display is still unclaimed, its claim is sent before the
                        // view switches to the latest gift with a fresh countdown. m_GetGiftInfo
                        // then holds the earlier gift, so its notifications animate only if it is
                        // also the latest.
                        if (!m_Chat.Chat.GiftIsGot(GiftInfo.msgId))
                        {
                            m_GetGiftInfo = GiftInfo;
                            m_AppProxy.SendGetGiftMsg(GiftInfo.msgId);
                        }
                        GiftInfo = m_Chat.Chat.GetLastestGiftInfo();
                        RefreshView();
                    }
                    break;
                case "EVT_GET_GIFT":
                    {
                        // The claim succeeded for the gift on display: coin burst, then after 0.8
                        // s the amount counts up from 0 to GiftInfo.count, the button fades in
                        // over 0.4 s and the popup closes 3 s later.
                        if (m_GetGiftInfo == GiftInfo)
                        {
                            VeryFS.Framework.Runtime.AudioUtil.PlaySound("audio/open_gift.mp3");
                            state.selectedIndex = 1;
                            skeletonAnim?.ClearState();
                            skeletonAnim?.AnimationState.SetAnimation(0, $"hongbao-jinbi", false);
                            skeletonAnim?.Update(0);
                            getNode.visible = false;
                            // Clearing the previous handle keeps a repeated notification from
                            // stacking two reveals.
                            TimerSystem.Instance.Clear(m_Timer1);
                            m_Timer1 = TimerSystem.Instance.TimeOnce(this, 0.8f, () =>
                            {
                                getNode.visible = true;
                                getBtn.visible = false;
                                // The doubled braces leave a literal +{0} in the string passed as
                                // the number format.
                                UIUtil.PlayNumberChangeAnim(countTxt, $"+{{0}}", 0, GiftInfo.count, 15, () =>
                                {
                                    getBtn.visible = true;
                                    getBtn.alpha = 0;
                                    getBtn.TweenFade(1, 0.4f);
                                    StartTimer3();
                                });
                            });
                        }
                    }
                    break;
                case "EVT_GIFT_HAS_GOT":
                    {
                        if (m_GetGiftInfo == GiftInfo)
                        {
                            // Already claimed: the empty envelope plays instead of the coin burst.
                            PlayGotAnim();
                        }
                    }
                    break;
                case "EVT_GET_GIFT_ERROR":
                    {
                        if (m_GetGiftInfo == GiftInfo)
                        {
                            // Claim failed: the popup shrinks back toward the badge and closes.
                            PlayZoomAnim();
                        }
                    }
                    break;
            }
        }

        private void StartTimer0()
        {
            // Stopping first keeps a single countdown loop.
            StopTimer0();
            m_Timer0 = TimerSystem.Instance.TimeLoop(this, 1, -1, RefreshTimeTxt);
        }

        private void StopTimer0()
        {
            if (m_Timer0 > 0)
            {
                TimerSystem.Instance.Clear(m_Timer0);
                m_Timer0 = 0;
            }
        }

        private void StartTimer3()
        {
            StopTimer3();
            m_Timer3 = TimerSystem.Instance.TimeOnce(this, 3, () =>
            {
                Close();
            });
        }

        private void StopTimer3()
        {
            if (m_Timer3 > 0)
            {
                TimerSystem.Instance.Clear(m_Timer3);
                m_Timer3 = 0;
            }
        }

        private void PlayZoomAnim()
        {
            // Uses the GiftItem passed in when the popup opened, if any; the popup shrinks toward that
            // item's position in content-pane space, or in place without one.
            var worldPos = m_GiftItem != null ? m_GiftItem.Component.TransformPoint(Vector2.zero, m_Window.contentPane) : content.xy;
            m_Window.contentPane.touchable = false;
            // Scale and move both run 0.8 s with the same ease, so they finish together and the
            // move's OnComplete can close the popup.
            content.TweenScale(new Vector2(0.2f, 0.2f), 0.8f).SetEase(FairyGUI.EaseType.QuadOut);
            content.TweenMove(worldPos, 0.8f).SetEase(FairyGUI.EaseType.QuadOut).OnComplete(() =>
            {
                m_Window.contentPane.touchable = true;
                Close();
                VeryFacade.Instance.SendNotificationImmediately("EVT_GIFT_PLAY_SHAKE_ANIM");
            });
        }

        private void PlayGotAnim()
        {
            state.selectedIndex = 2;
            // The gift is removed from the chat list as soon as it is known to be claimed.
            m_Chat.Chat.RemoveGiftInfo(GiftInfo);
            skeletonAnim?.ClearState();
            skeletonAnim?.AnimationState.SetAnimation(0, $"hongbao-kong", false);
            skeletonAnim?.Update(0);
            gotNode.visible = false;
            TimerSystem.Instance.Clear(m_Timer2);
            // gotNode appears after 1.36 s of the empty-envelope animation, and the popup closes 3
            // s after that.
            m_Timer2 = TimerSystem.Instance.TimeOnce(this, 1.36f, () =>
            {
                gotNode.visible = true;
                StartTimer3();
            });
        }

        private void BgClicked()
        {
            var now = TimeUtil.GetTimestampSecond();
            // Debounce at whole-second resolution: after a click at second 100, another at 100 is
            // ignored and one at 101 is accepted. The countdown and auto-open calls pass through
            // the same guard.
            if (now - m_LastClickTime < 1)
            {
                return;
            }
            m_LastClickTime = now;
            // Any path into a claim ends the countdown, so the countdown cannot send a second
            // claim.
            StopTimer0();
            // An unclaimed gift is claimed and then waits for a notification; one the chat already
            // marks as claimed goes straight to the empty envelope.
            if (!m_Chat.Chat.GiftIsGot(GiftInfo.msgId))
            {
                m_GetGiftInfo = GiftInfo;
                m_AppProxy.SendGetGiftMsg(GiftInfo.msgId);
            }
            else
            {
                PlayGotAnim();
            }
        }

        private void GetBtnClicked()
        {
            Close();
        }

        private void OkBtnClicked()
        {
            Close();
        }

        private void Close()
        {
            // Every close path, whether buttons, the auto-close timer or the shrink animation,
            // hides the window and sends EVT_REFRESH_GIFT.
            StopTimer0();
            m_Window.Hide();
            VeryFacade.Instance.SendNotification("EVT_REFRESH_GIFT");
        }
    }
}
