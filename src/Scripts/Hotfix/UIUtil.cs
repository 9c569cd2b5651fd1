/*
 * Gathers static UI helpers: modal message boxes, agreement-link text, navigation between the main
 * and login views, layout math, a number-roll animation and a scrolling marquee. Most methods are
 * independent and work through the shared facade to find mediators, proxies and views. Two pieces
 * of static state are shared across calls: the capture flag that turns the capture entry points
 * into early returns, and the single timer handle and callback that allow only one number
 * animation at a time. SplitRectWithHoles, MergeRects and TryMerge work as one pipeline: grid
 * cells are cut, hole cells are dropped, and adjacent cells are joined back into larger
 * rectangles.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using FairyGUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Scripts.Application;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;

using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Debug = UnityEngine.Debug;
using System.Diagnostics.Tracing;
using VeryFS.Utilities.Async;
using VeryFS.Framework;
using SensorsAnalytics;
using UnityEngine.Rendering;

namespace Scripts.Hotfix
{
    public static class UIUtil
    {
        /// <summary>Capture context label used by the code IDEs when they hide their web view for a capture.</summary>
        public const string CaptureSource_Code = "Code";

        const float interval = 40f;
        const float speed = 100f;

        /// <summary>
        /// Shared input helper that any caller can assign and read. Nothing in this class reads or
        /// writes it.
        /// </summary>
        public static CodeCommonQuickInput quickInput;
        /// <summary>
        /// 用于ide应用的引擎，计算一下屏幕内webview坐标，挪到app一边存储，应付尺寸变化。
        /// </summary>
        public static bool isNewCppIDE = false;

        public static System.Action OnBeginCapture;
        public static System.Action OnEndCapture;

        /// <summary>
        /// 收集正在展示的手机端webview，用于截屏
        /// </summary>
        public static List<EmbeddedBrowser> MobileBrowsers = new List<EmbeddedBrowser>();

        /// <summary>
        /// 暂时全展示模式（Lighttools还是那个界面），如果用这个方式刷新和截屏，最新版本集成了snapchrome的SDK，
        /// 理论上不需要这个方式了
        /// </summary>
        public static bool MortonScreenCapture = false;

        //拉起设置界面的其他弹窗
        private static string[] IgionWindows = new string[] { PopupWebViewMediator.Mname, "PopupSettings_PadMediator", "PopupSettingsMediator", "PopupSelectLevelMediator", "PopupLoadingMediator", "PopupDownloadMediator", "PopupUnitFinishMediator" };

        #region MsgBox API

        /// <summary>
        /// Bundles the arguments of the options-based MsgBox overload. SpecialType, when it is not
        /// null, takes priority over BoxType.
        /// </summary>
        public sealed class MsgBoxOptions
        {
            public string ViewName;
            public string Title;
            public string Prompt;

            public string Ok;
            public string Cancel;

            public MsgBoxType BoxType = MsgBoxType.OkOnly;

            public string SpecialType;

            public Action<MsgBoxWindow> OnPopupShow;
        }

        /// <summary>
        /// Instantiates a Spine prefab inside a 3D loader. The prefab is rescaled so it keeps its
        /// authored size whatever the stage scale is. Low-memory devices load the prefab name with
        /// "_low" appended. The method returns null when the instance has no SkeletonAnimation.
        /// </summary>
        public static async FSTask<Spine.Unity.SkeletonAnimation> LoadSpineAsync(GLoader3D loader3D, string spinePrefab)
        {
            if (DeviceInfo.LowMemoryDevice)
            {
                spinePrefab = $"{spinePrefab}_low";
            }
            var instance = await AppModule.CreatePrefabInstance(spinePrefab);
            // Undoes the stage scale and the content scale factor together. For example, a stage
            // scale of 2 with a factor of 1 gives a local scale of 0.5.
            var scale = Vector3.one / (Stage.inst.scale * GRoot.contentScaleFactor);
            instance.transform.localScale = scale;
            loader3D.SetWrapTarget(instance, true, (int)scale.x, (int)scale.y);
            var anim = instance.GetComponent<Spine.Unity.SkeletonAnimation>();

            return anim;
        }


        /// <summary>
        /// 判断是否有需要屏蔽操作的弹窗
        /// </summary>
        /// <returns></returns>
        public static bool IgionEvent()
        {
            bool status = false;
            for (var i = 0; i < IgionWindows.Length; i++)
            {
                var tempMediator = VeryFacade.Instance.RetrieveMediator(IgionWindows[i]);
                var window = tempMediator?.ViewComponent as PopupWindow;
                if (window != null && window.isShowing)
                {
                    status = true;
                    break;
                }
            }
            if (!status)
            {
                status = UIMsgBox.WindowInstance != null && UIMsgBox.WindowInstance.isShowing;
            }

            return status;
        }

        /// <summary>
        /// 已经改名为设置界面
        /// </summary>
        /// <returns></returns>
        public static async FSTask ShowSettingPanel()
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy != null)
            {
                string viewName = "PopupSettings_pad.Main";
                // The second assignment replaces the first, so the view that opens is always
                // "PopupSettings.Main". The window only opens when the AppProxy is registered.
                viewName = "PopupSettings.Main";//统一使用新版设置弹框
                await VeryFacade.Instance.ShowWindowAsync(viewName);
            }
        }

        /// <summary>
        /// Maps the enum to the box type string that UIMsgBox expects. Any value not listed,
        /// including the OK default, ends up as "okOnly". This switch must stay in step with
        /// GetMsgBoxSpecialType. This overload is the only one that passes the data object to the
        /// view. The returned int is the result of ShowModal.
        /// </summary>
        public static async FSTask<int> MsgBox(string viewName, string title, string prompt, string ok = null, string cancel = null, MsgBoxType boxType = MsgBoxType.OK, Action<MsgBoxWindow> onPopupShow = null, object data = null)
        {
            var view = (UIModule.GetObject(viewName)) as UIMsgBox;
            string specialType = "okOnly";
            switch(boxType)
            {
                case MsgBoxType.OkCancel:
                    specialType = "okCancel";
                    break;
                case MsgBoxType.OkCancelClose:
                    specialType = "okCancelClose";
                    break;
                case MsgBoxType.OkCancelResult2:
                    specialType = "okCancelResult2";
                    break;
            }
            view.data = data;
            view.SetContent(title, prompt, ok, cancel, specialType);
            view.HookPopupShowDelegate = onPopupShow;
            return await view.ShowModal();
        }

        public static async FSTask<int> MsgBox(MsgBoxOptions options)
        {
            // Validates the options first, because a missing ViewName would make the view lookup
            // fail later. Unlike the positional overload, this one does not set view.data.
            if (options == null) throw new ArgumentNullException("options");
            if (string.IsNullOrEmpty(options.ViewName)) throw new ArgumentException("ViewName is required.", "options");

            var view = UIModule.GetObject(options.ViewName) as UIMsgBox;
            string specialType = options.SpecialType ?? GetMsgBoxSpecialType(options.BoxType);
            view.SetContent(options.Title, options.Prompt, options.Ok, options.Cancel, specialType);
            view.HookPopupShowDelegate = options.OnPopupShow;
            return await view.ShowModal();
        }


        /// <summary>
        /// Takes the box type as a raw string, passes it straight to SetContent with an empty
        /// title, and sets no popup-show hook.
        /// </summary>
        public static async FSTask<int> MsgBox(string viewName, string prompt, string ok, string cancel, string boxType)
        {
            var view = (UIModule.GetObject(viewName)) as UIMsgBox;
            view.SetContent("", prompt, ok, cancel, boxType);
            return await view.ShowModal();
        }

        private static string GetMsgBoxSpecialType(MsgBoxType boxType)
        {
            switch (boxType)
            {
                case MsgBoxType.OkCancel:
                    return "okCancel";
                case MsgBoxType.OkCancelClose:
                    return "okCancelClose";
                case MsgBoxType.OkCancelResult2:
                    return "okCancelResult2";
                default:
                    return "okOnly";
            }
        }
        #endregion

        /// <summary>
        /// 构造协议文案
        /// </summary>
        /// <param name="defaultType">true 默认文本--我同意 </param>
        /// <returns></returns>
        public static string ConstructTextAgreement(bool defaultType = true)
        {
            string newRepoText = "";
            string colon = string.Empty;
            if (!defaultType)
            {
                newRepoText += "请先同意 ";
            }
            if (!string.IsNullOrEmpty(UIUtil.UserProtocolUrl)) newRepoText += $"<a href=\"{UIUtil.UserProtocolUrl}\">{I18NEx.Str("UserProtocol")}、</a>";
            if (!string.IsNullOrEmpty(UIUtil.PrivacyUrl)) newRepoText += $"<a href=\"{UIUtil.PrivacyUrl}\">{I18NEx.Str("PrivacyProtocol")}、</a>{colon}";
            if (!string.IsNullOrEmpty(UIUtil.ChildrenPrivacyUrl)) newRepoText += $"<a href=\"{UIUtil.ChildrenPrivacyUrl}\">{I18NEx.Str("ChildPrivacyProtocol")}</a>";
            if (!string.IsNullOrEmpty(GlobalSettings.PurchasePrivacyUrl)) newRepoText += $"<a href=\"{GlobalSettings.PurchasePrivacyUrl}\">、{I18NEx.Str("PurchaseProtocol")}</a>";
            newRepoText = newRepoText.TrimEnd('、');
            return newRepoText;
        }      
      
        /// <summary>
        /// 构造协议文案2
        /// </summary>
        /// <returns></returns>
        public static string ConstructTextAgreement2()
        {
            string newRepoText = "";
            if (!string.IsNullOrEmpty(UIUtil.UserProtocolUrl)) newRepoText += $"<a href=\"{UIUtil.UserProtocolUrl}\">{I18NEx.Str("UserProtocol")}、</a>";
            if (!string.IsNullOrEmpty(UIUtil.PrivacyUrl)) newRepoText += $"<a href=\"{UIUtil.PrivacyUrl}\">{I18NEx.Str("PrivacyProtocol")}、</a>";
            if (!string.IsNullOrEmpty(UIUtil.ChildrenPrivacyUrl)) newRepoText += $"<a href=\"{UIUtil.ChildrenPrivacyUrl}\">{I18NEx.Str("ChildPrivacyProtocol")}、</a>";
            if (!string.IsNullOrEmpty(GlobalSettings.PurchasePrivacyUrl)) newRepoText += $"<a href=\"{GlobalSettings.PurchasePrivacyUrl}\">{I18NEx.Str("PurchaseProtocol")}、</a>";
            if (!string.IsNullOrEmpty(GlobalSettings.QualificationUrl)) newRepoText += $"<a href=\"{GlobalSettings.QualificationUrl}\">\n{I18NEx.Str("QualificationCertificate")}</a>";
            newRepoText = newRepoText.TrimEnd('、');
            return newRepoText;
        }
        #region Lighttools || Fullscreen Capture

        /// <summary>
        /// When this is true, each object-taking capture method below logs and returns before doing
        /// anything else.
        /// </summary>
        public static bool DisableMobileCapture;

        public static void BeginCaptureWebView()
        {

        }

        public static void EndCaptureWebView()
        {

        }
        /// <summary>
        /// The only work here is logging. A GComponent context is identified by its GameObject
        /// name, any other context by its ToString, and the current browser count is logged with
        /// it.
        /// </summary>
        public static async FSTask BeginCaptureWebView(object context, bool allowDuplicate = true, bool hideWebView = true)
        {
            if (DisableMobileCapture)
            {
                Debug.Log("BeginCaptureWebView is disabled by logic");
                return;
            }

            if (context is GComponent)
                Debug.LogFormat("[Test]BeginCaptureWebView=>{0} {1}", (context as GComponent).gameObjectName, MobileBrowsers.Count);
            else
                Debug.LogFormat("[Test]BeginCaptureWebView=> {0} {1}", (object)context, MobileBrowsers.Count);
        }

        public static void EndCaptureWebView(object context)
        {
            if (DisableMobileCapture)
            {
                Debug.Log("EndCaptureWebView is disabled by logic");
                return;
            }
                
            Debug.Log("[Test]EndCaptureWebView=>" + (object)context);
        }

        #endregion


        /// <summary>
        /// 将指定的显示对象置于顶层
        /// </summary>
        /// <param name="view"></param>
        public static void BringViewToFront(GObject view)
        {
            var topIndex = 0;
            var index = 0;

            foreach (var obj in GRoot.inst.GetChildren())
            {
                index = GRoot.inst.GetChildIndex(obj);
                if (index > topIndex) topIndex = index;
            }
            GRoot.inst.SetChildIndex(view, topIndex);
        }

        /// <summary>
        /// This is async void, so callers cannot await it and exceptions are not returned to them.
        /// It navigates first and then waits one second. After that, only on Android devices whose
        /// model string contains the checked brand name, it asks the AppProxy to upload logs.
        /// </summary>
        public static async void NavigateMain()
        {
            if (GlobalDefine.UseUniversal)
            {
                VeryFacade.Instance.NavigateView("HomepageView.Universal");
            }
            else
            {
                VeryFacade.Instance.NavigateView("Main.Main");
            }
            
            HotLog.Debug("NavigateMain upload log 1!");
            await new WaitForSeconds(1f).AsTask();

            //华为设备上传最新日志，外部忙时出现点击取消时不触发日志上传
            if (UnityEngine.Application.platform == RuntimePlatform.Android && SystemInfo.deviceModel.Contains("HUAWEI"))
            {
                HotLog.Debug("NavigateMain upload log 2!");
                var proxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                proxy?.DoUploadLog(false);
            }
        }

        /// <summary>
        /// Both exam papers and assessments count as exam papers here. A null unit returns false.
        /// </summary>
        public static bool IsExamPaper(UnitItemMoton unit)
        {
            var isExamPaper = false;
            if (unit != null && (unit.unitType == UnitTypeDefine.ExamPaper || unit.unitType == UnitTypeDefine.Assessment))
            {
                isExamPaper = true;
            }
            return isExamPaper;
        }

        public static void NavigateLogin()
        {
            VeryFacade.Instance.NavigateView("Login.Universal");
        }

        /// <summary>
        /// Treats both login view variants as the login screen, comparing exact names against the
        /// current navigation state.
        /// </summary>
        public static bool CurrentIsLogin()
        {
            if(NavigateUICommand.CurrentViewName == "Login.Common" || NavigateUICommand.CurrentViewName =="Login.Universal")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when the app is in audit mode and running as an iPhone player. The URL
        /// properties below switch to fixed pages in that case.
        /// </summary>
        public static bool IosAudit => AppModule.IsAudit && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;

        #region telemarketing监管要求
        /// <summary>
        /// Outside iOS audit, these URLs come from GlobalSettings, and an empty value leaves its
        /// link out of the agreement text.
        /// </summary>
        public static string PrivacyUrl =>
            IosAudit ? "https://static.example/protocol/app/privacyiOS.html" :
            GlobalSettings.PrivacyUrl;

        public static string ChildrenPrivacyUrl =>
            IosAudit ? "https://static.example/protocol/app/childrenPrivacyiOS.html" :
            GlobalSettings.ChildrenPrivacyUrl;

        public static string thirdPartySDKUrl =>
            IosAudit ? "https://static.example/protocol/app/thirdPartySDKList.html" :
            "https://static.example/protocol/app/thirdPartySDK.html"; //此处暂时与android保持一致

        public static string UserProtocolUrl =>
            IosAudit ? "https://static.example/protocol/app/serviceiOS.html" :
            GlobalSettings.UserProtocolUrl;
        #endregion

        /// <summary>
        /// 返回区域内挖给定孔后的剩余矩形的集合
        /// </summary>
        public static List<Rect> SplitRectWithHoles(Rect area, List<Rect> holes)
        {
            // 收集X和Y方向上的坐标点，用于构建网格
            var xPoints = new List<float>();
            var yPoints = new List<float>();

            // 添加大矩形的边界坐标
            xPoints.Add(area.xMin);
            xPoints.Add(area.xMax);
            yPoints.Add(area.yMin);
            yPoints.Add(area.yMax);

            // 添加所有孔的边界坐标
            foreach (var hole in holes)
            {
                xPoints.Add(hole.xMin);
                xPoints.Add(hole.xMax);
                yPoints.Add(hole.yMin);
                yPoints.Add(hole.yMax);
            }

            // 排序坐标点
            xPoints.Sort();
            yPoints.Sort();

            // 生成网格单元（每个单元是大矩形内的最小区域，不是孔的一部分）
            var cells = new List<Rect>();
            for (int yi = 0; yi < yPoints.Count - 1; yi++)
            {
                float y1 = yPoints[yi];
                float y2 = yPoints[yi + 1];

                for (int xi = 0; xi < xPoints.Count - 1; xi++)
                {
                    float x1 = xPoints[xi];
                    float x2 = xPoints[xi + 1];
                    cells.Add(new Rect(x1, y1, x2 - x1, y2 - y1));
                }
            }

            // 过滤掉与孔重叠的网格单元
            var result = new List<Rect>();
            foreach (var cell in cells)
            {
                bool isHole = false;
                foreach (var hole in holes)
                {
                    if (IsCellInside(cell, hole))
                    {
                        isHole = true;
                        break;
                    }
                }
                // The area check drops cells that come from hole edges lying outside the area.
                if (!isHole && IsCellInside(cell, area))
                    result.Add(cell);
            }

            // 合并相邻的矩形
            return MergeRects(result);
        }

        // 检查网格单元与孔是否重叠
        private static bool IsCellInside(Rect cell, Rect hole)
        {
            return cell.xMin >= hole.xMin && cell.yMin >= hole.yMin
                && cell.xMax <= hole.xMax && cell.yMax <= hole.yMax;
        }

        // 合并可拼接的矩形
        public static List<Rect> MergeRects(List<Rect> rects)
        {
            if (rects.Count == 0)
                return rects;

            var merged = new List<Rect>(rects);
            bool didMerge;

            do
            {
                didMerge = false;

                // 检查是否还有可合并的矩形对
                for (int i = 0; i < merged.Count; i++)
                {
                    for (int j = i + 1; j < merged.Count; j++)
                    {
                        Rect newRect;
                        if (TryMerge(merged[i], merged[j], out newRect))
                        {
                            // 个数减一：移除两个旧矩形，添加一个新矩形
                            merged.RemoveAt(j); // 先移除索引大的
                            merged.RemoveAt(i);
                            merged.Insert(0, newRect); // 插入合并后的矩形
                            didMerge = true;
                            break; // 找到一个合并后跳出内层循环
                        }
                    }
                    if (didMerge)
                        break; // 找到一个合并后跳出外层循环
                }

            } while (didMerge); // 只要发生了合并就继续检查（直到所有能合并的都合并完）

            return merged;
        }

        // 合并两个矩形（水平或垂直方向）
        private static bool TryMerge(Rect a, Rect b, out Rect result)
        {
            result = default;

            // 检查水平方向是否可以合并
            if (Mathf.Approximately(a.yMin, b.yMin) && Mathf.Approximately(a.height, b.height))
            {
                if (Mathf.Approximately(a.xMax, b.xMin)) // a在左，b在右
                {
                    result = Rect.MinMaxRect(a.xMin, a.yMin, b.xMax, a.yMax);
                    return true;
                }
                else if (Mathf.Approximately(b.xMax, a.xMin)) // b在左，a在右
                {
                    result = Rect.MinMaxRect(b.xMin, b.yMin, a.xMax, a.yMax);
                    return true;
                }
            }
            // 检查垂直方向是否可以合并
            if (Mathf.Approximately(a.xMin, b.xMin) && Mathf.Approximately(a.width, b.width))
            {
                if (Mathf.Approximately(a.yMax, b.yMin)) // a在上，b在下
                {
                    result = Rect.MinMaxRect(a.xMin, a.yMin, a.xMax, b.yMax);
                    return true;
                }
                else if (Mathf.Approximately(b.yMax, a.yMin)) // b在上，a在下
                {
                    result = Rect.MinMaxRect(a.xMin, b.yMin, a.xMax, a.yMax);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the first rgb(r, g, b) match anywhere in the string, ignoring case and whitespace.
        /// Each channel is clamped to 0–255 and divided by 255, so "rgb(300, 0, 0)" gives red 1.
        /// Alpha is 1. A string with no match gives black, and a null string makes Regex.Match
        /// throw.
        /// </summary>
        public static Color ParseRgbString(string rgbString)
        {
            // 使用正则表达式匹配RGB数值（允许空白字符）
            string pattern = @"rgb\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)";
            Match match = Regex.Match(rgbString, pattern, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                // 解析RGB数值
                int r = int.Parse(match.Groups[1].Value);
                int g = int.Parse(match.Groups[2].Value);
                int b = int.Parse(match.Groups[3].Value);

                // 边界检查
                r = Mathf.Clamp(r, 0, 255);
                g = Mathf.Clamp(g, 0, 255);
                b = Mathf.Clamp(b, 0, 255);

                return new Color(r / 255f, g / 255f, b / 255f);
            }
            else
            {
                return Color.black;
            }
        }

        /// <summary>
        /// Sets the size to reach the far edge of the farthest child, measured from the component's
        /// origin. minWidth plus newWidth equals maxX. For example, children at x=10 (width 50) and
        /// x=100 (width 20) give a width of 120. Space to the left of the leftmost child is not
        /// removed. With no children the size becomes 0.
        /// </summary>
        public static void UpdateComponentSize(GComponent targetComponent, bool resizeW = true, bool resizeH = true)
        {
            float newWidth;
            float newHeight;
            float minWidth;
            float minHeight;
            if (targetComponent.numChildren > 0)
            {
                minWidth = int.MaxValue;
                minHeight = int.MaxValue;
                float maxWidth = int.MinValue;
                float maxHeight = int.MinValue;

                float cWidth;
                int childCount = targetComponent.numChildren;
                for (int i = 0; i < childCount; i++)
                {
                    GObject child = targetComponent.GetChildAt(i);

                    cWidth = child.x;
                    if (cWidth < minWidth) minWidth = cWidth;

                    cWidth = child.y;
                    if (cWidth < minHeight) minHeight = cWidth;

                    cWidth = child.x + child.actualWidth;
                    if (cWidth > maxWidth) maxWidth = cWidth;

                    cWidth = child.y + child.actualHeight;
                    if (cWidth > maxHeight) maxHeight = cWidth;
                }

                newWidth = maxWidth - minWidth;
                newHeight = maxHeight - minHeight;
            }
            else
            {
                minWidth = 0;
                minHeight = 0;
                newWidth = 0;
                newHeight = 0;
            }

            if (resizeW) targetComponent.width = Mathf.RoundToInt(minWidth + newWidth);
            if (resizeH) targetComponent.height = Mathf.RoundToInt(minHeight + newHeight);
        }

        #region 数字滚动动画

        /// <summary>
        /// Shared handle and end callback. Only one number animation can run at a time, across all
        /// text fields.
        /// </summary>
        private static int numberChangeAnimHandler;
        private static System.Action numberChangeCallback;
        /// <summary>
        /// 播放数字从beginNum逐渐变化为endNum动画
        /// </summary>
        /// <param name="textField">文字控件</param>
        /// <param name="text">显示文本语句</param>
        /// <param name="beginNum">起始数字</param>
        /// <param name="endNum">结束数字</param>
        /// <param name="totalFrameCount">动画总帧数</param>
        /// <param name="callback">播放结束回调</param>
        public static void PlayNumberChangeAnim(GTextField textField, string text, int beginNum, int endNum, int totalFrameCount = 15, Action callback = null, Action numberCallback = null)
        {
            var callbackTimes = 1;
            // The step is rounded away from zero, so the animation finishes within totalFrameCount
            // frames. For example, 0 to 100 over 15 frames gives a step of 7, and the last frame
            // clamps to 100. When beginNum equals endNum the step is 0 and the animation ends on
            // its first frame. The text is a format string that uses {0}.
            float fAddNum = endNum > beginNum ? Mathf.Ceil((endNum - beginNum) * 1.0f / (float)totalFrameCount) : Mathf.Floor((endNum - beginNum) * 1.0f / totalFrameCount);
            int addNum = (int)fAddNum;
            textField.text = string.Format(text, beginNum);
            // Starting a new animation stops the one already running and fires its completion
            // callback right away, so no callback is ever lost.
            if (numberChangeAnimHandler != 0)
            {
                TimerSystem.Instance.Clear(numberChangeAnimHandler);
                numberChangeAnimHandler = 0;
                numberChangeCallback?.Invoke();
                numberChangeCallback = null;
            }
            numberChangeCallback = callback;
            numberChangeAnimHandler = TimerSystem.Instance.FrameLoop(null, callbackTimes, -1, (times) =>
            {
                // The value is clamped so the final frame lands exactly on endNum. numberCallback
                // runs on every frame, including the last.
                beginNum = addNum > 0 ? Math.Min(beginNum + addNum, endNum) : Math.Max(beginNum + addNum, endNum);
                textField.text = string.Format(text, beginNum);
                var end = addNum > 0 ? beginNum >= endNum : beginNum <= endNum;
                if (end)
                {
                    TimerSystem.Instance.Clear(numberChangeAnimHandler);
                    numberChangeAnimHandler = 0;
                    numberChangeCallback?.Invoke();
                    numberChangeCallback = null;
                }
                numberCallback?.Invoke();

            });
        }

        #endregion


        /// <summary>
        /// 跑马灯
        /// </summary>
        public static void PlayScrollText(this GComponent scrollText, string content = "")
        {
            Transition transition = scrollText.GetTransition("scroll");
            if (transition == null)
            {
                Debug.LogWarning(scrollText.name + "这个物体不支持播放文字滚动动效。");
            }
            else
            {
                GTextField title = scrollText.GetChild("title").asTextField;
                GTextField titleCopy = scrollText.GetChild("titleCopy").asTextField;
                if (!string.IsNullOrEmpty(content))
                {
                    titleCopy.textFormat = title.textFormat;
                    titleCopy.color = title.color;
                    titleCopy.SetPosition(0, title.position.y, 0);
                }
                title.text = content;
                titleCopy.text = content;
                // This stops any earlier marquee tween. That works because the sequence below is
                // targeted at this same transform.
                title.displayObject.gameObject.transform.DOKill();
                if (title.width < scrollText.width)
                {
                    titleCopy.visible = false;
                    title.SetPosition((scrollText.width - title.width) / 2, 0, 0);
                }
                else
                {
                    titleCopy.visible = false;
                    Sequence sequence = DOTween.Sequence();
                    sequence.SetTarget(title.displayObject.gameObject.transform);
                    sequence.Append(title.displayObject.gameObject.transform.DOLocalMoveX(-title.width, title.width / speed).From(0).SetEase(Ease.Linear)).
                        Append(title.displayObject.gameObject.transform.DOLocalMoveX(0, scrollText.width / speed).From(scrollText.width).SetEase(Ease.Linear)).
                        Play().SetLoops(-1);
                }
            }

        }

        #region 标准截图测试：只截web的截图（默认主界面、登录页面）

        /// <summary>
        /// Same early return and logging as BeginCaptureWebView. The filter browser argument is not
        /// read.
        /// </summary>
        public static async FSTask BeginCaptureWebViewFilter(object context, bool allowDuplicate = true, EmbeddedBrowser filterEmbeddedBrowser = null)
        {
            if (DisableMobileCapture)
            {
                Debug.Log("BeginCaptureWebView is disabled by logic");
                return;
            }

            if (context is GComponent)
                Debug.LogFormat("[Test]BeginCaptureWebView=>{0} {1}", (context as GComponent).gameObjectName, MobileBrowsers.Count);
            else
                Debug.LogFormat("[Test]BeginCaptureWebView=> {0} {1}", (object)context, MobileBrowsers.Count);
        }
        public static async FSTask BeginCaptureWebViewFilter(object context, bool allowDuplicate = true, EmbeddedBrowser[] filterEmbeddedBrowsers = null)
        {
            if (DisableMobileCapture)
            {
                Debug.Log("BeginCaptureWebView is disabled by logic");
                return;
            }

            if (context is GComponent)
                Debug.LogFormat("[Test]BeginCaptureWebView=>{0} {1}", (context as GComponent).gameObjectName, MobileBrowsers.Count);
            else
                Debug.LogFormat("[Test]BeginCaptureWebView=> {0} {1}", (object)context, MobileBrowsers.Count);
        }

        public static void BeginCaptureWebView(EmbeddedBrowser browser)
        {

        }


        public static void EndCaptureWebView(EmbeddedBrowser browser)
        {
        }

        public static void SetWebViewAlpha(EmbeddedBrowser[] browsers,float value)
        {

        }

        /// <summary>
        /// The title is JSON-serialized so it becomes a quoted, escaped JavaScript string literal,
        /// for example "a\"b". The same title also becomes the browser object's name. A null
        /// browser or empty title makes the method return without changes.
        /// </summary>
        public static void SetBrowserTitle(EmbeddedBrowser browser,string title)
        {
            if (browser == null || string.IsNullOrEmpty(title)) return;
            browser.EvaluateJavaScript("document.title=" + JsonConvert.SerializeObject(title));
            browser.name = title;
        }
        #endregion
    }
}
