/*
 * Sets up the shared UI layer at startup. It picks the HTML link color, registers cursors,
 * preloads the "Universal" package and binds package items to custom component classes. It also
 * builds an ease curve and installs the navigation hooks on NavigateUICommand.
 * OnWillNavigateImmediate decides whether a page switch may animate, and OnNavigateView and
 * OnBackView slide pages horizontally when the homepage is on one side of the switch. The slide is
 * skipped if the other page is listed in ignoreNavigateAnimPages. Each slide blocks touch on both
 * pages for its 0.3 second tween, then restores touch and calls the callback.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public static class UniversalInitialization
    {
        /// <summary>
        /// Stays null until Initialize runs. It then holds a Bezier curve from (0,0) to (1,1) with
        /// control points (0.25,0.1) and (0.25,1).
        /// </summary>
        public static CustomEase customEase;
        
        /// <summary>
        /// 用于状态页面切换动画的标志，true表示立即切换，不播放过渡动画，false表示播放过渡动画
        /// </summary>
        public static bool navigateImmediate = false;

        /// <summary>
        /// 当UI页面导航完成并播放完毕动画时发送
        /// </summary>
        public static Action<GComponent> OnNavigateCompleted;
        
        /// <summary>
        /// Builds the item URL from the package and resource names and binds the creator to it. A
        /// throw is logged as a warning and swallowed, so one failing entry does not stop the
        /// registrations that follow it.
        /// </summary>
        private static void RegisterItemExtension(string pkgName, string resName, UIObjectFactory.GComponentCreator creator)
        {
            try
            {
                UIObjectFactory.SetPackageItemExtension(UIPackage.GetItemURL(pkgName, resName), creator);
            }
            catch (Exception e)
            {
                Debug.LogWarning("[UniversalInitialization]RegisterItemExtension exception: " + e);
            }
        }

        /// <summary>
        /// Must finish before navigation starts, because the NavigateUICommand delegates assigned
        /// at the end are what drive page transitions.
        /// </summary>
        public static async FSTask Initialize()
        {
            // The link color depends on the UseUniversal flag: orange-red when it is set, blue
            // otherwise.
            if (GlobalDefine.UseUniversal)
            {
                HtmlParseOptions.DefaultLinkColor = new Color32(255, 80, 0, 255);
            }
            else
            {
                HtmlParseOptions.DefaultLinkColor = new Color32(58, 103, 204, 255);
            }

            // 自定义鼠标光标，Icon角度方向是左上角，Pivot是手指点击位置的坐标
            var cursorPivot = UnityEngine.Application.platform == RuntimePlatform.OSXPlayer
                ? new Vector2(9f, 0)
                : new Vector2(15, 6);
            // "clickhand" and "text-link" load the same texture with the same pivot. The pivot is
            // (9,0) on macOS players and (15,6) elsewhere.
            Stage.inst.RegisterCursor("clickhand", Resources.Load<Texture2D>("Icons/icon-cursor-clickhand"),
                cursorPivot);
            Stage.inst.RegisterCursor("text-link", Resources.Load<Texture2D>("Icons/icon-cursor-clickhand"),
                cursorPivot);
            // The transparent cursor is pivoted at (0.5,0.5).
            Stage.inst.RegisterCursor("transparent", Resources.Load<Texture2D>("Icons/transparent"), Vector2.one * 0.5f);

            // Awaited, so the "Universal" package is loaded before the registrations below look up
            // its item URLs.
            await UIModule.PreloadPackagesAsync("Universal");

            // Most items get a CursorButton with the "clickhand" cursor. Combo boxes, their popup,
            // the Spine item and the masked icon get their own component classes instead.
            RegisterItemExtension("Universal", "ActivityClassItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ExtendedRadioItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ActivityClassCombox_item", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonIconBlue", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonIconAutoSize", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonWireBlue", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonWireYellow", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonYellow", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonYellowAutoWidth", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonDummy", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonWireWhite", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonGrayAutoWidth", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonRetry", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "SpineOnEnable", () => new SpineOnEnable());
            RegisterItemExtension("Universal", "SubjectsCombo_popup", () => new ComboDropdownWindow());
            RegisterItemExtension("Universal", "SubjectsCombo", () => new CustomComboBox());
            RegisterItemExtension("Universal", "NormalUnitItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonLevelNumber", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "PageButton1", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "CommonMaskedIcon", () => new MaskedIcon());
            RegisterItemExtension("Universal", "HomepageLiveBar", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "AreaCodeCombo", () => new CustomComboBox());
            RegisterItemExtension("Universal", "ButtonIconText", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "ButtonBackground", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "Checkbox", () => new CursorButton("clickhand"));
            RegisterItemExtension("Universal", "MyworksDropdown", () => new CustomComboBox());
            RegisterItemExtension("Universal", "MyworksDropdown2", () => new CustomComboBox());
            RegisterItemExtension("Universal", "MistakeCourseCombo", () => new CustomComboBox());
            RegisterItemExtension("Universal", "MistakeCombo", () => new CustomComboBox());
            RegisterItemExtension("Universal", "ButtonIcon_FreeScale", () => new CursorButton("clickhand"));

            RegisterItemExtension("3DPlayer", "EquipItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "ShopItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "PanelRaidoButton", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "QualityButton", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "ColorItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "MakeupPartItem", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "BtnSave", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "BtnBack", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "EquipRadioButton", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "CoinBar", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "BtnCancel70", () => new CursorButton("clickhand"));
            RegisterItemExtension("3DPlayer", "BtnOk70", () => new CursorButton("clickhand"));

            RegisterItemExtension("Universal", "HomepageCreationItem", () => new CursorButton("clickhand"));
            
            // URLs are per package, so "SpineOnEnable" here is a separate registration from the
            // one in "Universal".
            RegisterItemExtension("Morton", "SpineOnEnable", () => new SpineOnEnable());
            RegisterItemExtension("Morton", "ButtonLeftArrow", () => new CursorButton("clickhand"));
            RegisterItemExtension("Morton", "ButtonLeftArrow2", () => new CursorButton("clickhand"));
            RegisterItemExtension("Morton", "ButtonLeftArrow3", () => new CursorButton("clickhand"));
            RegisterItemExtension("Morton", "ButtonNumber", () => new CursorButton("clickhand"));
            RegisterItemExtension("Morton", "ButtonOk", () => new CursorButton("clickhand"));
            RegisterItemExtension("Morton", "ButtonOk2", () => new CursorButton("clickhand"));

            // Stored in a public static field.
            customEase = new CustomEase();
            customEase.Create(new List<GPathPoint> {
                new GPathPoint { pos = Vector3.zero, control1 = new Vector3(0.25f, 0.1f, 0), control2 = new Vector3(0.25f, 1f, 0), curveType = GPathPoint.CurveType.Bezier },
                new GPathPoint { pos = new Vector3(1, 1, 0), control1 = Vector3.zero, control2 = Vector3.zero, curveType = GPathPoint.CurveType.Bezier },
            });

            // Wraps OnNavigateView so that the command's callback runs first. OnNavigateCompleted
            // then fires with the destination component, or with null when the destination or its
            // Object is null.
            NavigateUICommand.NavigateTransition = (from, to, callback) =>
            {
                OnNavigateView(from, to, () =>
                {
                    callback?.Invoke();
                    OnNavigateCompleted?.Invoke(to?.Object?.Component);
                });
            };
            
            // Back navigation goes straight to OnBackView, without raising OnNavigateCompleted.
            NavigateUICommand.BackTransition = OnBackView;

            // Consulted to decide whether a switch is immediate; returning false lets the
            // transitions above animate.
            NavigateUICommand.WillNavigateImmediate = OnWillNavigateImmediate;
        }
        
        /// <summary>
        /// View names that never get the slide animation, in either direction, when paired with the
        /// homepage.
        /// </summary>
        private static List<string> ignoreNavigateAnimPages = new List<string>()
        {
            "Stage.Morton",
            "Login.Common",
            "UserProfile.Main",
            "LiveRoomPrepare.Main",
            "LiveRoom.Main",
            "Login.Universal",
            "MobileConnectHardwareView.Hardware",
        };
        
        /// <summary>
        /// Returns false only when navigateImmediate is false and either side is
        /// "HomepageView.Universal". For example, from the homepage to "UserProfile.Main" with the
        /// flag false gives false. The ignore list is not checked here; OnNavigateView applies it
        /// later.
        /// </summary>
        private static bool OnWillNavigateImmediate(string from, string to)
        {
            HotLog.Debug($"[Initialization]OnWillNavigateImmediate, from={from},to={to}, immediate=" + navigateImmediate);
            if (!navigateImmediate && (from == "HomepageView.Universal" || to == "HomepageView.Universal"))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// A null source means there is no page to animate away from, so the callback runs at once.
        /// </summary>
        private static void OnNavigateView(ViewComponent from, ViewComponent to, Action callback)
        {
            HotLog.Debug($"[Initialization]OnNavigateView, from={from?.Name},to={to?.Name}");
            
            if (from == null)
            {
                callback?.Invoke();
            }
            else if (from.Name == "HomepageView.Universal" && !ignoreNavigateAnimPages.Contains(to.Name))
            {
                // Touch is blocked on both pages so input cannot reach either one mid-slide. The
                // tween's completion handler restores it.
                from.Object.Component.touchable = false;
                to.Object.Component.touchable = false;
                // The homepage plays its own "hide" transition, if it has one, while the new page
                // slides in.
                var transition = from.Object.Component.GetTransition("hide");
                transition?.Play();
                // The new page starts one screen width to the right and moves to x = 0 over 0.3
                // seconds.
                to.Object.Component.x = GRoot.inst.width;
                to.Object.Component.TweenMoveX(0, 0.3f).OnComplete(() =>
                {
                    // The null checks guard against a page's Object or Component being gone by the
                    // time the tween completes.
                    if (from.Object != null && from.Object.Component != null)
                    {
                        from.Object.Component.touchable = true;
                    }
                    
                    if (to.Object != null && to.Object.Component != null)
                    {
                        to.Object.Component.touchable = true;
                    }

                    callback?.Invoke();
                }).SetEase(EaseType.CubicInOut);
            }
            else if (to.Name == "HomepageView.Universal")
            {
                //从个人中心脚手架返回的情况，调用 OnBackView
                OnBackView(from, to, () =>
                {
                    // Navigating forward into the homepage reuses the back animation, so the
                    // leaving page slides out to the right.
                    callback?.Invoke();
                });
            }
            else
            {
                // Any other pair of pages switches with no animation.
                callback?.Invoke();
            }
        }
        
        private static void OnBackView(ViewComponent from, ViewComponent to, Action callback)
        {
            // Both views are dereferenced here without null checks, so callers must pass non-null
            // views.
            HotLog.Debug($"[Initialization]OnBackView, from={from.Name},to={to.Name}");
            
            // Animates only when returning to the homepage from a page that is not in the ignore
            // list.
            if (!ignoreNavigateAnimPages.Contains(from.Name) && to.Name == "HomepageView.Universal")
            {
                from.Object.Component.touchable = false;
                to.Object.Component.touchable = false;
                // The homepage plays its "show" transition, if it has one, while the leaving page
                // slides away.
                var transition = to.Object.Component.GetTransition("show");
                transition?.Play();
                var p = from.Object.Component.parent;
                // Places the leaving page at the homepage's child index. With the leaving page at
                // 3 and the homepage at 5, the leaving page moves to 5 and the homepage shifts to
                // 4, so the leaving page draws on top while it slides.
                p.SetChildIndex(from.Object.Component, p.GetChildIndex(to.Object.Component));
                // Slides the leaving page from its current x to one screen width over 0.3 seconds.
                from.Object.Component.TweenMoveX(GRoot.inst.width, 0.3f).OnComplete(() =>
                {
                    if (from.Object != null && from.Object.Component != null) 
                    {
                        from.Object.Component.touchable = true;
                        // Resets x to 0, so the page is back in place if it is shown again.
                        from.Object.Component.x = 0;
                    }
                    
                    if (to.Object != null && to.Object.Component != null)
                    {
                        to.Object.Component.touchable = true;
                    }

                    callback?.Invoke();
                }).SetEase(EaseType.CubicInOut);
            }
            else
            {
                // A return to the homepage without the slide still plays its "show" transition.
                // After that, the callback runs immediately.
                if (to.Name == "HomepageView.Universal")
                {
                    var transition = to.Object.Component.GetTransition("show");
                    transition?.Play();
                }
                
                callback?.Invoke();
            }
        }
    }
}
