/*
 * Drives the home-page toolbar's local compilation banner and retry button from notifications.
 * OnLocalCCMsg maps each compilation event name to a banner state, a progress fill and a retry
 * visibility, and reports the check and download milestones to SensorsAnalytics with properties
 * built by AppProxy. A shared ccRestTimer hides the banner a set delay after a download or
 * cpp-processing result, and a newer result cancels any pending timer first. Clicking the retry
 * item is limited to one accepted click per two seconds; an accepted click sends
 * CMD_CPP_LOCAL_COMPILATION and hides the button until a later failure shows it again.
 */
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Cysharp.Threading.Tasks;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using SensorsAnalytics;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 首页工具栏-本地编译
    /// </summary>
    internal class HomePageLocallCCItem : ToolbarItem
    {

        private GComponent ccBanner;
        private GComponent ccRetry;
        /// <summary>
        /// The banner's "state" controller. This code selects 0 when the banner is hidden, 1 while
        /// the environment is checked, 2 while downloading, 3 after a successful download, and 4
        /// after a failed download or cpp processing failure.
        /// </summary>
        private Controller ccBanerStateCtrl;
        /// <summary>
        /// The banner's "downloadStatus" controller, switched between 0 and 1 around 60% download
        /// progress.
        /// </summary>
        private Controller ccBanerdownloadStatusCtrl;
        private GImage ccFillImg;
        /// <summary>
        /// The pending timer that hides the banner after a result. It is null when none is pending,
        /// and its callback clears it itself.
        /// </summary>
        private FSTimer ccRestTimer;
        /// <summary>
        /// Holds the realtimeSinceStartup of the last accepted retry. It starts at 0, so a click in
        /// the first two seconds after startup is also refused.
        /// </summary>
        private float lastRetryTime;
        private AppProxy appProxy;

        public HomePageLocallCCItem(GComponent root, GComponent item) : base(item, "本地编译")
        {
            // The toolbar item itself serves as the retry button. It starts hidden, and clicking
            // it requests a new compile.
            item.visible = false;
            item.onClick.Set(OnLocalCCRetryClicked);
            ccRetry = item;
            // 初始化CC条
            ccBanner = root.GetChild("CCBanner").asCom;
            ccBanner.visible = false;
            ccBanerStateCtrl = ccBanner.GetController("state");
            ccBanerStateCtrl.selectedIndex = 0;
            ccBanerdownloadStatusCtrl = ccBanner.GetController("downloadStatus");
            SetBannerDownloadStatus(0);
            ccFillImg = ccBanner.GetChild("fill").asImage;
            ccFillImg.fillAmount = 0;
            // AppProxy supplies the common tracking properties that each analytics event below
            // starts from.
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
        }

        // Local CC相关协议处理
        public void OnLocalCCMsg(INotification notification)
        {
            // Cases are keyed by notification name; any other name reaches default and changes
            // nothing.
            switch (notification.Name)
            {
                // 开始检查环境
                case "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_START":
                    {
                        SetRetryVisible(false);
                        SetBannerStatus(true, 1);
                        ccBanner.GetTransition("detect").Play(); // 提示文本动效
                        
                        // 上报事件-开始检测编译环境
                        Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                        SensorsDataAPI.Track("u3d_cpp_localcompile_check_start", properties);
                    }
                    break;
                // 环境检查结果
                case "EVT_CPP_LOCAL_COMPILATION_CHECK_ENV_RESULT":
                    {
                        SetRetryVisible(false);
                        SetBannerStatus(false, 0);
                        
                        // 上报事件-结束检测编译环境
                        bool checkSucceeded = (bool)notification.Body;
                        Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                        properties.Add("checkresult", checkSucceeded ? "succeed" : "fail");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_check_end", properties);
                    }
                    break;
                // cpp文件处理成功, 但写入cpp到jni文件夹中失败
                case "EVT_CPP_LOCAL_COMPILATION_CPP_PROCESS_RESULT":
                    // rest is declared in this case but is scoped to the whole switch block, which
                    // is why the download-result case assigns it without declaring it again.
                    bool rest = (bool)notification.Body;
                    // Only a failure is shown; a true body leaves the banner and the retry button
                    // untouched.
                    if (!rest)
                    {
                        SetRetryVisible(false);
                        SetBannerStatus(true, 4);
                        // Cancels any pending hide so that an older timer cannot hide the banner
                        // while this failure state is showing.
                        if (ccRestTimer != null)
                        {
                            ccRestTimer.Cancel();
                        }
                        // After the 3000 delay, unless cancelled, the banner is hidden with state
                        // 0. The callback clears ccRestTimer first, so a cancelled timer also
                        // leaves no reference behind.
                        ccRestTimer = FSTimer.Create(3000, (isCancel) =>
                        {
                            ccRestTimer = null;
                            if (isCancel) return;
                            SetBannerStatus(false, 0);
                        });
                    }
                    break;
                // 展示重试按钮
                case "EVT_CPP_LOCAL_COMPILATION_SHOW_RETRY":
                    SetRetryVisible(true);
                    SetBannerStatus(false, 0);
                    break;
                // 下载开始
                case "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_START":
                    {
                        SetRetryVisible(false);
                        SetBannerStatus(true, 2);
                        // Resets the fill so that a new download starts from empty rather than
                        // from the last run's progress.
                        ccFillImg.fillAmount = 0;
                        // 上报事件-本地编译edison&cpp文件下载开始
                        Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                        properties.Add("downloadstate", "start");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_download", properties);
                    }
                    break;
                // 下载进度
                case "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_PROGRESS":
                    // A null body is ignored, which leaves the fill and the status as they were.
                    if (notification.Body != null)
                    {
                        var percent = (float)notification.Body;
                        ccFillImg.fillAmount = percent;
                        // Progress above 0.6 selects download status 1 and progress at or below
                        // 0.6 selects 0, and each branch writes only when the index changes. For
                        // example, 0.75 with index 0 selects 1, and a later 0.5 selects 0 again.
                        if (percent > 0.6f && ccBanerdownloadStatusCtrl.selectedIndex != 1)
                        {
                            SetBannerDownloadStatus(1);
                        }
                        else if (percent <= 0.6f && ccBanerdownloadStatusCtrl.selectedIndex != 0)
                        {
                            SetBannerDownloadStatus(0);
                        }
                    }
                    break;
                // 下载结果
                case "EVT_CPP_LOCAL_COMPILATION_DOWNLOAD_RESULT":
                    {
                        rest = (bool)notification.Body;
                        // 下载结束后将重试按钮隐藏
                        SetRetryVisible(false);
                        // State 3 on success or 4 on failure is shown until the timer below hides
                        // the banner.
                        SetBannerStatus(true, rest ? 3 : 4);
                        if (ccRestTimer != null)
                        {
                            ccRestTimer.Cancel();
                            ccRestTimer = null;
                        }
                        // The lambda reads the rest captured from this call, so after the delay
                        // the retry button appears only if this download failed.
                        ccRestTimer = FSTimer.Create(3000, (isCancel) =>
                        {
                            ccRestTimer = null;
                            if (isCancel) return;
                            SetBannerStatus(false, 0);
                            // 本地编译环境被永久禁用时不再显示重试
                            if (PlayerPrefs.GetInt("IsForbidLocalCCEnvironment",0) == 1) 
                            {
                                Debug.Log($"[Local CC] 本地编译环境永久禁用, 禁用重试");
                                SetRetryVisible(false);
                            } 
                            else SetRetryVisible(!rest);
                        });
                        // 上报事件-本地编译edison&cpp文件下载结束
                        Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                        properties.Add("downloadstate", rest ? "finish" : "error");
                        SensorsDataAPI.Track("u3d_cpp_localcompile_download", properties);
                    }
                    break;
                default:
                    break;
            }
        }

        // Local CC重试
        private void OnLocalCCRetryClicked()
        {
            // A click within 2 seconds of the last accepted one only shows a hint. For example, if
            // a click was accepted at 10.0, a click at 11.5 is refused and one at 12.1 is sent.
            if (Time.realtimeSinceStartup - this.lastRetryTime < 2)
            {
                VeryFacade.Instance.ShowHint("操作过于频繁，请稍后再试");
                return;
            }
            this.lastRetryTime = Time.realtimeSinceStartup;
            // The button is hidden at once; the next SHOW_RETRY event or failed download result
            // shows it again.
            VeryFacade.Instance.SendNotification("CMD_CPP_LOCAL_COMPILATION", true);
            this.SetRetryVisible(false);
        }

        // 设置banner显示状态. index: 对应Scratch Creation皮肤包中banner界面Compile Controller的index值
        private void SetBannerStatus(bool visible, int index = 0)
        {
            // The null checks let this run even if the banner or its controller was not found.
            if (ccBanner != null) ccBanner.visible = visible;
            if (ccBanerStateCtrl != null) ccBanerStateCtrl.selectedIndex = index;
        }

        /// <summary>
        /// Unlike SetBannerStatus, this has no null check, so it relies on the constructor having
        /// found the "downloadStatus" controller.
        /// </summary>
        private void SetBannerDownloadStatus(int index)
        {
            ccBanerdownloadStatusCtrl.selectedIndex = index;
        }

        private void SetRetryVisible(bool visible)
        {
            if (ccRetry == null) return;
            ccRetry.visible = visible;
        }
    }
}
