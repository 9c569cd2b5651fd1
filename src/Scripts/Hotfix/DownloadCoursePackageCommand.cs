/*
 * Handles a request to download a course unit package. When the unit's detail reports a positive
 * download size, it records an element-click analytics event and opens the download popup with
 * that size and the unit. Otherwise nothing needs downloading, so it marks the live-course flag,
 * optionally sends the enter-chapters command, and signals the download end. The work runs in an
 * async void method, so Execute returns before it finishes, and errors are only logged.
 */
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 特定项目专用  非通用课程
    /// </summary>
    public class DownloadCoursePackageCommand : VeryCommand
    {
        private const string TAG = "DownloadCoursePackageCommand";

        public override void Execute(INotification notification)
        {
            // Not awaited, because ExecuteAsync is async void, so the command returns while the
            // popup may still be opening.
            ExecuteAsync(notification);
        }

        async private void ExecuteAsync(INotification notification)
        {
            HotLog.LogTrack(TAG, "ExecuteAsync");
            AppProxy _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            try
            {
                UnitItemMoton unitCfg = notification.Body as UnitItemMoton;
                // A size of zero or less means there is nothing to download. A null body or
                // detailInfo throws here, and the catch below only logs it.
                if (unitCfg.detailInfo.downloadBytes > 0)
                {
                    int totalSize = unitCfg.detailInfo.downloadBytes;
                    CourseProxy.Start_SW();
                    var data = new Dictionary<string, object>();
                    data["page_name"] = "课程中心";
                    data["refer_name"] = "首页";
                    data["block_name"] = "下载课包";
                    data["element_name"] = "课包unit";
                    _appProxy.FillCommonTrackProperties(data, false);
                    SensorsDataAPI.Track("element_click", data);

                    // The wait indicator is closed before the popup is awaited, so it does not
                    // stay over the download window.
                    UIModule.CloseModalWait();//防webserver卡住

                    UnitItemDetailInfo learningUnitDetailInfo = _appProxy.GetLearningUnitDetailItem();

                    // The popup receives the byte count first and the unit second.
                    await Facade.ShowWindowAsync("PopupDownload.Main", new object[] { totalSize, unitCfg }, true);
                }
                else
                {
                    if (_appProxy.isInLiveCourse)
                    {
                        _appProxy.isMortonDownloaded = true;
                    }
                    if (_appProxy.enterMortonAfterDownlad == true)
                    {
                        SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);
                    }
                    // Sent on every no-download path, after the optional enter command, so
                    // listeners see the end event whether or not chapters are entered.
                    SendNotification("EVT_CHAPTER_DOWNLOAD_END", unitCfg);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("DownloadCoursePackageCommand exception : {0}", e.ToString());
            }
        }
    }
}
