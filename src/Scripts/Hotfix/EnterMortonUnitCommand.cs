/*
 * Loads a unit's detail data and starts its course package. ExecuteAsync sets the app status to
 * LOADING, which also rejects a second call while loading. It fetches the detail info in a way
 * that depends on the launch kind, checks memory for 3D courses, and sets up IM and preset voices
 * for formal class courses. It then either runs the prepare-course Morton preview or calls
 * EnterUnit. EnterUnit builds the package URL list and starts the course proxy download, or in
 * editor asset mode sends CMD_ENTER_MORTON_CHAPTERS directly. The exits for missing data,
 * cancellation, low memory and a bad package restore the saved previous status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using PureMVC.Interfaces;
using Scripts.Application;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class EnterMortonUnitCommand : VeryCommand
    {
        const string TAG = "EnterMortonUnitCommand";
        /// <summary>
        /// The status before LOADING is kept in a field so EnterUnit, which runs later, can restore
        /// it when a package entry is invalid.
        /// </summary>
        AppStatus enterOldStatus;
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async void ExecuteAsync(INotification notification)
        {
            HotLog.LogTrack(TAG, $"ExecuteAsync");
            CourseProxy.Start_SW(true);
            var unitCfg = (UnitItemMoton)notification.Body;

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // LOADING works as a re-entry lock: the status is set below before any await, so a
            // second command arriving during the load returns here.
            if (appProxy.Status == AppStatus.LOADING)
            {
                // morton下的头像退出进程 会始终进入主页 导致重复进入课程
                HotLog.LogTrack(TAG, "repeat enter morton unit");
                return;
            }
            AppStatus oldStatus = appProxy.Status;
            enterOldStatus = oldStatus;
            appProxy.Status = AppStatus.LOADING;

            UIModule.ShowModalWait();

            UnitItemDetailInfo unitItemDetailInfo = null;
            LaunchArgument arg = AppModule.LaunchArgument;
            // For prepare-course launches, detail info comes from the prepared data or from the
            // preview unit's chapter zip info. Any other prepare case leaves it null, which ends
            // in the hint below.
            if (arg is PrepareCourseArgument courseArg)
            {
                //在检测课件有没有更新
               await PythonSoftUtil.CheckJsCodeUpdate();
                // 预览任务 直接let it go
                if (courseArg.data.unitInfo.IsHaveUnitInfo() || courseArg.data.IsPreviewQuestV2)
                {
                    unitItemDetailInfo = PrepareCourseCommand.BuildUnitItemDetailInfo();
                }
                else if(courseArg.data.IsPreviewUnit())
                {
                    unitCfg.lessonLevelUnitData = new LessonLevelUnitData();
                    unitItemDetailInfo = await PrepareCourseCommand.GetUnitChaptersZipInfo(courseArg.data.unitInfo.unitId);
                }
            }
            else if(appProxy.isInLiveCourse)
            {
                // In a live course, detail info already on the unit config is reused; it is only
                // fetched when that is null.
                unitItemDetailInfo = unitCfg.detailInfo ?? await appProxy.GetLiveRoomUnitItemDetailInfo(unitCfg.subjectId, unitCfg.templateId,
                    unitCfg.levelId, unitCfg.unitId, unitCfg.categoryId);
            }
            else
            {
                unitItemDetailInfo = await appProxy.GetUnitItemDetailInfo(unitCfg.subjectId, unitCfg.templateId,
                    unitCfg.levelId, unitCfg.unitId, unitCfg.categoryId);
                // A cancelled request closes the modal wait shown above and returns.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    appProxy.Status = oldStatus;
                    UIModule.CloseModalWait();
                    return;
                }
            }

            // Missing detail data shows a hint, restores the old status and closes the wait before
            // returning.
            if (unitItemDetailInfo == null)
            {
                Facade.ShowHint(I18NEx.Str("NoUnitDetailData"));
                appProxy.Status = oldStatus;
                UIModule.CloseModalWait();
                return;
            }
            // systemMemorySize is in megabytes, and the block applies only on mobile platforms.
            // Example: a phone reporting 1800 is refused, while a desktop is never stopped by this
            // check.
            if (unitItemDetailInfo.customLabels.Contains("3D编程"))
            {
                //8G MAC 电脑大概2000
                if (SystemInfo.systemMemorySize < 1900 && UnityEngine.Application.isMobilePlatform)
                {
                    UIModule.CloseModalWait();
                    await UIModule.MsgBox("提示", "当前设备不支持！3D课程对设备性能要求较高（内存至少2G），请使用更高配置的电脑！");
                    appProxy.Status = oldStatus;
                    return;
                }
            }
            // The wait is shown again because the 3D branch may have closed it only to show the
            // message box.
            UIModule.ShowModalWait();

            // 初始化IM
            IMHelper.Instance.Init(appProxy);
            appProxy.unitSessionId = Guid.NewGuid().ToString();
            // Only formal courses with a positive class id join the class broadcast room once IM
            // connects. For these, preset voice config is fetched only when PresetVoicesData has
            // no entry for the unit id.
            if (unitCfg.classId > 0 && SubjectsDefine.IsFormalCourse(unitCfg.subjectId, unitCfg.categoryId))
            {
                IMHelper.Instance.ConnectCallback = async (ConnectionStatus connectStatus) =>
               {
                   if (connectStatus == ConnectionStatus.Connected)
                   {
                       await IMHelper.Instance.JoinBroadcastRoom(unitCfg.classId, unitCfg.unitId);
                   }
               };

                // 预设消息取到了就在进入下一阶段过程中取work组件的数据给他设置一下
                if (!appProxy.PresetVoicesData.ContainsKey(unitCfg.unitId))
                {
                    /*预设信息的时候会去work那边同步预设声音的数据 如果班级的数据过多会导致 进教室的时候wifi卡顿 程序也会卡顿*/
                    UIModule.ShowModalWait();
                    await appProxy.GetPresetVoiceAndVideoConfig(unitCfg.classId, unitCfg.unitId);
                }
            }

            // Stored on the unit config here because EnterUnit and the chapters command both read
            // unitCfg.detailInfo.
            unitCfg.detailInfo = unitItemDetailInfo;
            // The awaits above may let the status change; if it is no longer LOADING this entry is
            // abandoned.
            if (appProxy.Status != AppStatus.LOADING)
            {
                UIModule.CloseModalWait();
                return;
            }
            // The Morton preview (but not quest v2) downloads and unpacks the preview package
            // itself. On failure it shows an error and quits the application; otherwise it sends
            // the chapters command directly, without EnterUnit.
            if (AppModule.LaunchArgument is PrepareCourseArgument isPreviewCourseArg1 && isPreviewCourseArg1.IsPreviewMorton && !isPreviewCourseArg1.IsPreviewQuestV2)
            {
                var result = await DoPreviewMorton(unitCfg);
                if (!result)
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), $"[PrepareCourse]morton preview failed ");
                    HotLog.Info("[PrepareCourse]morton preview failed");
                    UnityEngine.Application.Quit();
                }
                // 预览morton课件设置当前信息用于后续出错上报
                appProxy.SetLearningUnitDetailItem(unitItemDetailInfo);
                // 预览morton课件
                SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);

                return;
            }

            // A teacher in a live course gets every chapter of every part unlocked before the
            // package is entered.
            if (appProxy.isInLiveCourse && !appProxy.isStudent)
            {
                // 远程课老师默认解锁全部
                foreach (var part in unitItemDetailInfo.parts)
                {
                    foreach (var chapter in part.chapters)
                    {
                        chapter.unlocked = true;
                    }
                }
            }
            else if (AppModule.LaunchArgument is PrepareCourseArgument isPreviewCourseArg2 && isPreviewCourseArg2.IsPreviewQuestV2)
            {
                // 考试才走这
                await PrepareCourseCommand.GetMorotnCfg();
            }
            await EnterUnit(unitCfg);
        }

        /// <summary>
        /// Starts the package download through the course proxy. In the editor with editor asset
        /// loading, it skips the download and sends CMD_ENTER_MORTON_CHAPTERS at once.
        /// </summary>
        protected async FSTask EnterUnit(UnitItemMoton unitCfg)
        {
            CourseProxy.Start_SW(true);
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var unitInfo = unitCfg.detailInfo;
            var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");

            if (!UnityEngine.Application.isEditor || !ResourceModule.IsEditorLoadAsset)
            {
                //  下载资源
                if (courseProxy.Downloading)
                {
                    // 下载中点入口直接忽略
                }
                else
                {
                    // "MacOS" maps to "Mac", and low-memory devices add "_Mini". Example: a
                    // low-memory Mac asks for "Mac_Mini" first; if no package exists for that
                    // name, it falls back to "Mac" and logs an error.
                    string platformName = "MacOS" == ResourceModule.PlatformName ? "Mac" : ResourceModule.PlatformName;
                    if (DeviceInfo.LowMemoryDevice)
                    {
                        platformName += "_Mini";
                    }
                    List<MortonPackageInfo> downloadUrls = unitInfo.GetMortonPackagePathes(platformName);
                    if (downloadUrls.Count == 0)
                    {
                        if (platformName.EndsWith("_Mini"))
                        {
                            platformName = "MacOS" == ResourceModule.PlatformName ? "Mac" : ResourceModule.PlatformName;
                            downloadUrls = unitInfo.GetMortonPackagePathes(platformName);
                            HotLog.Error($"platformName={platformName} levelId={unitCfg.levelId} templateId={unitCfg.templateId} 没有低配课包 使用高配课包代替");
                        }

                    }

                    HotLog.Debug($"download Count={downloadUrls.Count},platformName={platformName}");

                    // The list is rebuilt from scratch with one entry per package, in package
                    // order; an invalid entry is added before the check, so the list keeps it and
                    // everything before it.
                    appProxy.unitUrlData.Clear();
                    for (var i = 0; i < downloadUrls.Count; i++)
                    {
                        ChapterUrlData cdata = ChapterUrlData.Creat(downloadUrls[i].arrangementId, downloadUrls[i].url);
                        appProxy.unitUrlData.Add(cdata);
                        // This return restores the status and closes the modal wait.
                        if (cdata.arrangementID <= 0 || string.IsNullOrEmpty(cdata.chapterUrl))
                        {
                            // 测试服其他模板课包还没上传
                            await UIModule.MsgBox(I18NEx.Str("Error"), $"{I18NEx.Str("CourseBundleError")},UnitId:{unitInfo.id} arrangementId:{cdata.arrangementID}");
                            appProxy.Status = enterOldStatus;
                            UIModule.CloseModalWait();
                            return;
                        }
                    }
                    // These steps run only after every entry has passed the check, and the
                    // download starts with the wait shown.
                    AppProxy.CompressTextureSpecialProcess(unitInfo);
                    appProxy.SetLearningUnitDetailItem(unitInfo);
                    UIModule.ShowModalWait();
                    courseProxy.StartDownLoad(unitCfg);
                }
            }
            else
            {
                // 包含试用
                appProxy.SetLearningUnitDetailItem(unitInfo);
                SendNotification("CMD_ENTER_MORTON_CHAPTERS", unitCfg);
            }

        }


        /// <summary>
        /// Deletes the arrangement's course folder under the persistent bundles path, then
        /// downloads the preview zip with a 120 second timeout and unpacks it there. Afterwards it
        /// merges the package checklist into the loaded manifest. It returns false only when the
        /// user cancels a retry; manifest errors are logged and still return true.
        /// </summary>
        protected async FSTask<bool> DoPreviewMorton(UnitItemMoton unitCfg)
        {
            var unitInfo = unitCfg.detailInfo;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            PrepareCourseArgument arg = AppModule.LaunchArgument as PrepareCourseArgument;
            // 首先删掉对应文件夹的东西
            //项目根目录
            var zipPath = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative + $"course/{arg.data.unitInfo.arrangementId}";
            if (System.IO.Directory.Exists(zipPath))
                System.IO.Directory.Delete(zipPath, true);
            var zipUrl = arg.data.unitInfo.zipUrl;
            UnityEngine.Debug.Log($"DoPreviewMorton_zipUrl={zipUrl}");
            while (true)
            {
                using (var mUWR = UnityEngine.Networking.UnityWebRequest.Get(zipUrl))
                {
                    try
                    {
                        mUWR.timeout = 120;
                        mUWR.certificateHandler = new AppWebRequestCert();
                        await mUWR.SendWebRequest().AsTask(null);
                        byte[] results = mUWR.downloadHandler.data;
                        //然后解压
                        using (var stream = new System.IO.MemoryStream(results))
                        using (var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read))
                        {
                            var extractRoot = System.IO.Path.GetFullPath(zipPath);
                            // The trailing separator keeps the prefix test exact: without it a
                            // root ending in "course/12" would also accept a path under
                            // "course/123".
                            if (!extractRoot.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                            {
                                extractRoot += System.IO.Path.DirectorySeparatorChar;
                            }
                            foreach (var entry in archive.Entries)
                            {
                                var filePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(zipPath, entry.FullName));
                                if (!filePath.StartsWith(extractRoot, StringComparison.Ordinal))
                                {
                                    UnityEngine.Debug.LogError($"DoPreviewMorton skip entry outside target folder: {entry.FullName}");
                                    continue;
                                }
                                // Directory entries end with a separator, so only their folder
                                // is created.
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filePath));
                                // Directory entries have an empty Name, so after creating their
                                // folder there is no file to write.
                                if (string.IsNullOrEmpty(entry.Name))
                                    continue;
                                using (var entryStream = entry.Open())
                                using (var fileOut = System.IO.File.Create(filePath))
                                    await entryStream.CopyToAsync(fileOut);
                            }
                        }
                        // Leaves the retry loop only after every entry has been handled.
                        break;
                    }
                    catch (Exception ex)
                    {
                        VeryFS.Framework.App.Log.Error($"{ex.Message}, {mUWR.responseCode.ToString()}");
                        int r = await UIModule.MsgBox("错误提示", $"预览下载莫顿课包失败,请重试", VeryFS.Framework.Runtime.MsgBoxType.OkCancel, "networkError");
                        // A message box result of 0 cancels the preview; any other result repeats
                        // the download from the start.
                        if(r == 0)
                        {
                            return false;
                        };
                    }
                }
            }

            // 资源打包出错 不能因为打包时出错导致预览失败
            try
            {
                // The checklist is merged only when a manifest is already loaded and assets are
                // not loaded through the editor; a load failure is logged and does not fail the
                // preview.
                if (ABLoader.Manifest != null && !ResourceModule.IsEditorLoadAsset)
                {
                    var manifest = ABLoader.LoadManifest($"course/{arg.data.unitInfo.arrangementId}/checklist");
                    if (manifest != null)
                    {
                        ABLoader.Manifest.Merge(manifest);
                    }
                    manifest = null;
                }
                // 预览morton课件设置当前信息用于后续出错上报
                appProxy.SetLearningUnitDetailItem(unitInfo);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"load Failed=" + $"course/{arg.data.unitInfo.arrangementId}/checklist" + "," + ex.ToString());
            }
            return true;
        }
    }
}
