/*
 * Configures a Python question for hardware-download mode and prepares everything it needs before
 * opening the Python IDE. The constructor reads an optional pre-file URL from the question config
 * into the shared commonInfo. ShowQuestionUI then works in order. It shows a loading popup, checks
 * homework submission and fetches the draft. It then downloads and unzips the pre-file into a
 * per-user, per-course cache folder, queries hardware status for one board type, and finally opens
 * the IDE with commonInfo. GetCacheDirectoryPath decides that folder, so free-creation and course
 * questions extract to different places.
 */
using System.Collections.Generic;
using Scripts.Hotfix;
using System.IO;
using System.IO.Compression;
using System.Text;
using static Scripts.Hotfix.Hardware.DravilixAI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public class PythonHardwareDownloadQuestionTemplate : PythonQuestionTemplate
    {
        public PythonHardwareDownloadQuestionTemplate(Config.IConfig config) : base(config)
        {
            // Base parsing runs first, then the override below sets the hardware-download IDE type
            // and pre-file URL on the same commonInfo.
            base.InitConfig(config);
            InitConfig(config);
        }

        /// <summary>
        /// Returns the base draft bytes unchanged.
        /// </summary>
        public override async FSTask<byte[]> GetDraftEx()
        {
            byte[] ret = await base.GetDraftEx();
            return ret;
        }

        protected override void InitConfig(Config.IConfig config)
        {
            if (commonInfo != null)
            {
                commonInfo.ideType = PythonSoftIdeType.HardwareDownload;
            }

            // The URL is read only from questionItem.preFile.url; if either level is absent,
            // preFileUrl keeps whatever value it already had.
            if (config != null && config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                if (questionItem != null && questionItem.Has("preFile"))
                {
                    var preFile = questionItem.Read("preFile");
                    commonInfo.preFileUrl = preFile.ReadString("url");
                }
            }
        }

        private string GetCacheDirectoryPath()
        {
            // Example: user 42, class 3, unit 5, course 12, scene 7, calculus 2 gives
            // .../python/cache/42/class_3/unit_5/12_7_2, while free creation gives
            // .../python/cache/42/freeCreation.
            string cachePath = $"{Application.persistentDataPath}/python/cache" + $"/{AppProxy.UserId}";
            if (commonInfo.isFreeCreation)
            {
                return cachePath + $"/freeCreation";
            }
            else
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                var learningProxy = courseProxy.LearningProxy;
                int unitId = learningProxy.UnitId;
                int courseId = learningProxy.CourseId;
                int sceneId = learningProxy.CurrentSceneId;
                int calculusId = learningProxy.CurrentCalculusId;
                int classId = learningProxy.ClassId;

                //按课程组织目录
                var classPath = cachePath + $"/class_{classId}/unit_{unitId}";
                // Only the class/unit folder is created here; the last path segment is left to the
                // caller to create.
                if (!Directory.Exists(classPath))
                    Directory.CreateDirectory(classPath);
                return classPath + $"/{courseId}_{sceneId}_{calculusId}";
            }
        }
        private async FSTask DownPreFile()
        {
            var url = commonInfo.preFileUrl;
            if (!string.IsNullOrEmpty(url))
            {
                var loader = new WwwLoader(url);
                // Extraction target is a prefile subfolder of the cache path; CreateDirectory also
                // creates any missing parent folders.
                string preFilePath = $"{GetCacheDirectoryPath()}" + $"/prefile";
                if (!Directory.Exists(preFilePath))
                {
                    Directory.CreateDirectory(preFilePath);
                }

                Debug.LogFormat("download prefile file start:{0}", url);
                loader.Start(delegate (bool ok, object resultObject)
                {
                    Debug.LogFormat("download prefile file callback:{0}", ok);
                    if (ok == true)
                    {
                    }
                });

                // The callback only logs, so completion and success are read from the loader's
                // flags after this wait.
                await FSTask.When(() => loader.isCompleted);
                if (loader.isSuccess == true)
                {
                    try
                    {
                        string preFileRoot = Path.GetFullPath(preFilePath);
                        // The trailing separator keeps the containment check exact: without it, a
                        // root ending in prefile would also accept paths in a sibling folder such
                        // as prefile2.
                        if (!preFileRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            preFileRoot += Path.DirectorySeparatorChar;
                        }

                        // The whole download is held in memory, and entry names are decoded with
                        // the GB2312 code page.
                        using (Stream fs = new MemoryStream(loader.data))
                        using (ZipArchive zipStream = new ZipArchive(fs, ZipArchiveMode.Read,
                                   false, System.Text.Encoding.GetEncoding("GB2312")))
                        {
                            foreach (var entry in zipStream.Entries)
                            {
                                // Backslashes become slashes so entries zipped with Windows
                                // separators still extract into nested folders.
                                var entryFullName = entry.FullName.Replace(@"\", "/");
                                var entryPath = Path.GetFullPath(Path.Combine(preFileRoot, entryFullName));
                                // Entries that resolve outside the prefile folder, for example
                                // through .. segments, are logged and skipped.
                                if (!entryPath.StartsWith(preFileRoot, System.StringComparison.Ordinal))
                                {
                                    Debug.LogErrorFormat("UnZip prefile skip entry outside folder:{0}", entry.FullName);
                                    continue;
                                }
                                var fileInfo = new FileInfo(entryPath);
                                if (fileInfo.Directory != null && !fileInfo.Directory.Exists)
                                {
                                    fileInfo.Directory.Create();
                                }

                                // Directory entries end with a slash, so their file name is empty
                                // and nothing is written; their folder was already created above.
                                var fileName = Path.GetFileName(entryFullName);
                                if (!string.IsNullOrEmpty(fileName))    //忽略空文件,例如别人压缩的时候选中了文件夹，会产生一个空目录
                                {
                                    using (var entryStream = entry.Open())
                                    {
                                        using (var ms = new MemoryStream())
                                        {
                                            entryStream.CopyTo(ms);
                                            byte[] bytes = ms.ToArray();
                                            File.WriteAllBytes(entryPath, bytes);
                                            bytes = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Exception exception)
                    {
                        // Any exception stops extraction of the remaining entries, but files
                        // already written stay on disk.
                        Debug.LogErrorFormat(" UnZip prefile exception {0}", exception.ToString());
                    }
                }
                else
                {
                    Debug.LogErrorFormat("DownLoad PreFile Fail:{0}:{1}", url, loader.error);
                }
                // The loader is released whether or not the download succeeded.
                loader.Release();
                Debug.LogFormat("download prefile file succ:{0}", preFilePath);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await its completion.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            EnterTime = Time.realtimeSinceStartup;
            LoadFinish = false;

            // The loading popup is shown only when it is not already visible and either loading
            // removal is off or a live course is running.
            if (!PopupLoadingMediator.IsVisible && (!GlobalDefine.isRemoveLoading || AppModule.IsInLiveCourse))
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);

            if (IsHomework)
            {
                HasAlreadySubmitHomework = false;
                var homework = await CourseProxy.LearningProxy.RequestHomework(0);
                if (homework?.homeworkItems?.Count > 0)
                {
                    HasAlreadySubmitHomework = true;
                }
            }

            // Exams, homework editing and free creation skip the draft fetch.
            if (!commonInfo.isExam && !editHomework && !commonInfo.isFreeCreation)
            {
                await GetDraft(); //提前获取草稿，避免界面多次刷新
            }
            // The pre-file is fetched after the draft and before the IDE opens, so the extracted
            // files already exist when the IDE loads.
            await DownPreFile();

            if (commonInfo.controlBoardType == BOARD_INFO.BoardName)
            {
                await AppProxy.GetHardwareOnlineStatus();
            }

            if (commonInfo.isFreeCreation)
            {
                UIModule.ShowModalWait();
                int ret = await PythonSoftUtil.CheckJsCodeSingleUpdate("PythonWeb");
                UIModule.CloseModalWait();
                // Any result other than 1 aborts: a message box is shown, the loading popup is
                // hidden and the IDE is never opened.
                if (ret != 1)
                {
                    await UIModule.MsgBox("IDE资源异常", "请检查网络正常后重试", MsgBoxType.OK);
                    VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                    return;
                }
                // Free creation navigates to the IDE view, while course questions open it as a
                // window; both pass commonInfo.
                VeryFacade.Instance.NavigateView("PopupPythonSoftIDE.PythonIDE", new object[] { commonInfo });
            }
            else
            {
                VeryFacade.Instance.ShowWindowAsync("PopupPythonSoftIDE.PythonIDE", new object[] { commonInfo }, false);
            }
        }
    }
}
