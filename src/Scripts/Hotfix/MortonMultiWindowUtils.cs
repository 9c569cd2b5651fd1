/*
 * Moves the UI into and out of sub-window mode, and captures that screen as JPG bytes.
 * InitMultiWinodw creates the sub-window, sizes the IDEGUI screen to it, registers two commands,
 * drops views through ResetUI and makes sure both hint views exist. DiposeMultiWinodw undoes those
 * steps, but only while sub-window mode is on. ResetUI picks which views to drop using the three
 * static dictionaries. GetMortonScreenCaptureData grabs one rendered frame and crops it to the
 * sub-window through GetMortonScreenCaptureTexture. ScaleSubWindowUI fits a single component into
 * its anchor parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    public static class MortonMultiWindowUtils
    {
        /// <summary>
        /// ResetUI never drops a view from a package listed here. The list is empty, so no package
        /// is currently exempt.
        /// </summary>
        private static Dictionary<string, bool> resetViewBlackPackDict = new Dictionary<string, bool>
        {
        };
        /// <summary>
        /// ResetUI never drops the views listed here. In the enable path this loading popup is also
        /// passed to CloseAllWindows so that it stays open.
        /// </summary>
        private static Dictionary<string, bool> resetViewBlackViewDict = new Dictionary<string, bool>
        {
            { "PopupLoadingMulti.MultiWindowMain", true },
        };
        /// <summary>
        /// ResetUI drops the views listed here whatever their mode, unless a blacklist also names
        /// them.
        /// </summary>
        public static Dictionary<string, bool> resetViewWhiteViewDict = new Dictionary<string, bool>
        {
            { "Hints.MultiWindowMain", true },
        };

        public static async FSTask InitMultiWinodw(Vector2 size, Vector2 pos, int subjectId, bool useSubCamera = true)
        {
            // The sub-window has to exist before ResetUI runs, because ResetUI logs an error and
            // returns when sub-window mode is off.
            UIModule.InitialSubWindow(MultiWindowMainViewNamesDef.FullScreenPkgExtensions,MultiWindowMainViewNamesDef.FullScreenViewNames,size,pos);
            MultiWindowMainViewNamesDef.Initialize();
            InitIDEGUI(size, pos, subjectId);
            VeryFacade veryFacade = VeryFacade.Instance;
            veryFacade.RegisterCommand("CMD_NAVIGATE_MAIN_VIEW", () => { return new NavigateUIManViewCommand(); });
            veryFacade.RegisterCommand("CMD_LIVE_COURSE_UPLOAD_IDE_SCREENSHOT", () => { return new LiveCourseCaptureMortonScreenshotCmd(); });
            // ResetUI sends a notification named CMD_NAVIGATE_MAIN_VIEW, so it runs only after
            // that command has been registered above.
            ResetUI(true);

            // Each hint view is fetched and given mediators only when it is missing, so an
            // existing view does not get them registered a second time.
            if (veryFacade.GetView("Hints.Common") == null)
            {
                ViewComponent ui = await veryFacade.RetrieveViewAsync("Hints.Common");
                ui.RegisterMediators(null);
            }
            if (veryFacade.GetView("Hints.MultiWindowMain") == null)
            {
                ViewComponent ui = await veryFacade.RetrieveViewAsync("Hints.MultiWindowMain");
                ui.RegisterMediators(null);
            }
        }

        public static async FSTask DiposeMultiWinodw()
        {
            // Outside sub-window mode nothing is undone and the method returns at once.
            if (UIModule.IsSubWindowMode)
            {
                VeryFacade veryFacade = VeryFacade.Instance;
                // ResetUI(false) must run before DisposeSubWindow, because ResetUI returns early
                // once sub-window mode is off.
                ResetUI(false);
                UIModule.DisposeSubWindow();
                IDEGUI.Screen.Reset();
                veryFacade.RemoveCommand("CMD_NAVIGATE_MAIN_VIEW");
                veryFacade.RemoveCommand("CMD_LIVE_COURSE_UPLOAD_IDE_SCREENSHOT");
                // Only the mediators of the multi-window hint view are removed; the view itself
                // stays with the facade.
                ViewComponent ui_hints = VeryFacade.Instance.GetView("Hints.MultiWindowMain");
                ui_hints?.RemoveMediators();
                if (veryFacade.GetView("Hints.Common") == null)
                {
                    ui_hints = await veryFacade.RetrieveViewAsync("Hints.Common");
                    ui_hints?.RegisterMediators(null);
                }
            }
        }

        public static void ResizeSubWindow(Vector2 size, Vector2 pos, int subjectId = 0)
        {
            UIModule.ResizeSubWindow(size, pos);
            // IDEGUI is sized again with the new size and position so it matches the resized
            // sub-window.
            InitIDEGUI(size, pos, subjectId);
        }

        static void ResetUI(bool enableSubWindow)
        {
            if (!UIModule.IsSubWindowMode)
            {
                Debug.LogError(string.Format("[Multi Window Reset] Not in sub window mode! enableSubWindow: {0}", enableSubWindow));
                return;
            }

            //需要回存的界面
            List<UIObject> removedViews = new List<UIObject>();
            var uiMem = UIModule.GetUiObjectsInumerator();
            while (uiMem.MoveNext())
            {
                var uiObject = uiMem.Current.Value;
                if (uiObject == null || uiObject.Component == null) continue;

                // 如果是主界面白名单界面、需要初始模式改变的界面、并且不在黑名单中的界面，则隐藏
                bool isResetShow = resetViewWhiteViewDict.ContainsKey(uiObject.ViewName)
                    || (uiObject.isInSubWindowMode != enableSubWindow && (!enableSubWindow || uiObject.AnchorParent == UIModule.SubwindowRoot)); //克隆入窗体，需要重设父级的ui，不需再记录ui包状态
                if (isResetShow && !resetViewBlackPackDict.ContainsKey(uiObject.PackageName) && !resetViewBlackViewDict.ContainsKey(uiObject.ViewName))
                {
                    removedViews.Add(uiObject);
                }
            }
            // The enumerator is disposed before any window is closed.
            uiMem.Dispose();

            // Both navigation channels are told to drop their navigated views before the windows
            // close.
            VeryFacade.Instance.SendNotificationImmediately("CMD_NAVIGATE_MAIN_VIEW", null, "__REMOVE_NAVIGATE_VIEWS");
            VeryFacade.Instance.SendNotificationImmediately("NAVIGATE", null, "__REMOVE_NAVIGATE_VIEWS");

            if (enableSubWindow)
            {
                UIModule.CloseAllWindows(false, new List<string>() { "PopupLoadingMulti.MultiWindowMain" });
            }
            else
            {
                // The disable path calls CloseAllWindows with both flag values; the enable path
                // uses only false and exempts the loading popup.
                UIModule.CloseAllWindows(true);
                UIModule.CloseAllWindows(false);
            }

            // Collected views lose their mediators and are removed from the facade. A view the
            // facade no longer returns is skipped.
            foreach (var ui in removedViews)
            {
                ViewComponent view = VeryFacade.Instance.RetrieveView(ui.ViewName);
                if (view == null) continue;

                view.RemoveMediators();
                VeryFacade.Instance.RemoveView(view);
            }
        }

        private static void InitIDEGUI(Vector2 size, Vector2 pos, int subjectId = 0)
        {
            // NeedScaleIDEGUI returns true for any subjectId, so this branch runs on every call.
            if (NeedScaleIDEGUI(subjectId))
            {
                // IDEGUI.Screen初始化需要高度+2，否则裁切大小有误差
                size.y += 2f;
                // Both vectors are converted by the content scale factor. For example, size
                // 800x600 at factor 2 becomes 800x602 and then 1600x1204.
                IDEGUI.Screen.InitSubWindow(size * UIContentScaler.scaleFactor, pos * UIContentScaler.scaleFactor);
            }
        }

        private static bool NeedScaleIDEGUI(int subjectId)
        {
            return true;
        }

        public static async FSTask<byte[]> GetMortonScreenCaptureData(bool isStudent = true)
        {
            // On a failed capture this empty array is returned, never null.
            byte[] textureBytes = new byte[0];
            var disableMobileCapture = UIUtil.DisableMobileCapture;
            // The previous flag value is restored straight after the capture, before the null
            // check can return.
            UIUtil.DisableMobileCapture = false;
            // 重新允许截屏，防止编辑区卡屏界面黑屏无法截图

            Debug.Log("Capture Morton Screen");
            // Unity's CaptureScreenshotAsTexture needs the end of the frame so the image holds the
            // fully rendered frame.
            await new WaitForEndOfFrame().AsTask();
            var texture2D = ScreenCapture.CaptureScreenshotAsTexture();
            UIUtil.DisableMobileCapture = disableMobileCapture;
            if (texture2D == null)
            {
                Debug.Log("[Morton Screen Capture] Capture failed, please check your device settings.");
                return textureBytes;
            }

            if (UIModule.IsSubWindowMode)
            {
                // In sub-window mode the frame goes through GetMortonScreenCaptureTexture, which
                // crops only when isStudent is false.
                var texture = GetMortonScreenCaptureTexture(texture2D, isStudent);
                textureBytes = texture.EncodeToJPG();
                Object.Destroy(texture);
            }
            else
            {
                textureBytes = texture2D.EncodeToJPG();
            }

            if (UnityEngine.Application.isEditor)
            {
                // In the editor every capture overwrites the same file under persistentDataPath,
                // so the result can be inspected.
                var path = Path.Combine(UnityEngine.Application.persistentDataPath, "CustomAreaScreenshot.jpg");
                File.WriteAllBytes(path, textureBytes);
                Debug.Log("[Morton Screen Capture] Save screenshot to " + path);
            }

            Object.Destroy(texture2D);
            return textureBytes;
        }

        public static Texture2D GetMortonScreenCaptureTexture(Texture2D texture2D, bool isStudent = true)
        {
            if (texture2D == null)
            {
                // A null input makes it take a fresh capture right here, without waiting for the
                // end of the frame.
                texture2D = ScreenCapture.CaptureScreenshotAsTexture();
            }

            if (isStudent)
            {
                // Students get the whole frame back uncropped, as the same texture object.
                return texture2D;
            }
            
            try
            {
                float scaleFacter = UIContentScaler.scaleFactor;
                int x = (int)(UIModule.SubwindowRoot.x * scaleFacter);
                // FairyGUI measures y downward from the top, but texture pixel rows count up from
                // the bottom. For example, GRoot height 1080, sub-window y 100 and height 600 at
                // scale 1 give y = 1080 - 100 - 600 = 380.
                int y = (int)((GRoot.inst.height - UIModule.SubwindowRoot.y - UIModule.SubwindowRoot.height) * scaleFacter);
                // Width and height are clamped so the region does not run past the texture's right
                // or top edge.
                int w = Mathf.Min((int)(UIModule.SubwindowRoot.width * scaleFacter), texture2D.width - x);
                int h = Mathf.Min((int)(UIModule.SubwindowRoot.height * scaleFacter), texture2D.height - y);
                Texture2D retTexture = new Texture2D(w, h);
                Color[] pixels = texture2D.GetPixels(x, y, w, h);
                retTexture.SetPixels(pixels);
                retTexture.Apply();
                return retTexture;
            }
            catch (Exception e)
            {
                Debug.LogError("[Morton Screen Capture] GetMortonScreenCaptureTexture failed: " + e.Message);
                return texture2D;
            }
        }

        public static void ScaleSubWindowUI(GComponent viewComponent)
        {
            // It does nothing outside sub-window mode or when the component has no anchor parent.
            if (!UIModule.IsSubWindowMode || viewComponent.anchorParent == null) return;

            var subwindowRoot = viewComponent.anchorParent;
            var scale_x = subwindowRoot.size.x / GRoot.inst.size.x;
            var scale_y = subwindowRoot.size.y / GRoot.inst.size.y;
            viewComponent.pivotX = 0.5f;
            viewComponent.pivotY = 0f;
            // Only scale_y is applied, on both axes, which keeps the aspect ratio. With GRoot at
            // 1920x1080 and a 960x540 parent, scale_y is 0.5 and the size becomes 1920x1080, which
            // shows as 960x540 after scaling.
            viewComponent.SetSize(subwindowRoot.size.x / scale_y, GRoot.inst.size.y);  // 比例很关键，如果宽高比跟subwindowRoot不同的话一定要根据最终按哪边对齐来调整scale_x和scale_y的比例，否则展示会不同
            viewComponent.Center();
            // Both pivots are zero when position and scale are set, so the top-left corner lands
            // on the parent's position and the scaling grows from there.
            viewComponent.pivotX = 0f;
            viewComponent.SetXY(subwindowRoot.position.x, subwindowRoot.position.y);
            viewComponent.SetScale(scale_y, scale_y);

            if (viewComponent is PopupWindow popup)
            {
                // Popups have setCenter cleared so they keep this placement.
                popup.setCenter = false;
            }
        }

        /// <summary>
        /// 子窗口显示老师直播端
        /// </summary>
        /// <param name="liveInfo"></param>
        /// <param name="obj"></param>
        public static void SetSubwindowTeacherLiveScreen(LiveClassInfo liveInfo, GObject obj)
        {
            // 模拟教师退出直播页面的情况，liveInfo传null
            if (liveInfo == null || obj == null)
                UIModule.SetSubwindowTeacherLiveScreen(null);
            else
                UIModule.SetSubwindowTeacherLiveScreen(obj);
        }
    }
}
