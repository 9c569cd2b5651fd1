/*
 * Opens the hardware C++ IDE. The constructor installs a CPPNewHardwareCommonInfo with the IDE
 * type. InitConfig copies questionItem settings into it: run mode, pre-file URL, board and device
 * needs. ShowQuestionUI shows a loading popup, checks whether homework was already submitted,
 * loads a draft unless homework is being edited, downloads and unzips the pre-file archive into a
 * per-lesson cache folder, then opens the IDE window with that same commonInfo object. Every later
 * cast to CPPNewHardwareCommonInfo relies on the constructor replacing the CPPNewCommonInfo that
 * the JS base created.
 */
using Dravilix.Morton3D.Player.Config;
using Scripts.Application;
using Scripts.Hotfix;
using GlobalDefine = Scripts.Hotfix.GlobalDefine;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using VeryFS.Framework.App;
using UnityEngine.Networking;
using System;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player.CppNew
{
    /**
     * 编程自由编辑页面
     */
    public class CPPNewHardwareTemplate : CPPNewJSTemplate
    {
        public CPPNewHardwareTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {
            // Replaces the common info built by the base constructor, so the hardware-only fields
            // read in InitConfig and DownPreFile exist on the object.
            commonInfo = new CPPNewHardwareCommonInfo();
            (commonInfo as CPPNewHardwareCommonInfo).ideType = ideType;
            name = "CPP";   

        }

        public override async void ShowQuestionUI()
        {
            // Entry time uses unscaled real time since startup, so time scale changes do not
            // affect it.
            EnterTime = Time.realtimeSinceStartup;
            LoadFinish = false;
            // Stays false when the app proxy, learning unit or lesson unit data is missing, which
            // falls back to the ordinary loading popup.
            var isFunnyC = false;
            AppProxy _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var data = _appProxy?.GetLearningUnit();
            if (data != null)
            {
                if (data.lessonLevelUnitData != null)
                    isFunnyC = data.lessonLevelUnitData.isFunnyCUnit();
            }
            //显示界面
            if (!PopupLoadingMediator.IsVisible && (!GlobalDefine.isRemoveLoading || AppModule.IsInLiveCourse))
            {
                if (isFunnyC)
                    VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common", null, true);
                else
                    VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            }
            if (IsHomework)
            {
                // Reset first, then set true only if RequestHomework(0) returns at least one item;
                // a null result, null list or empty list leaves it false.
                HasAlreadySubmitHomework = false;

                MortonHomework homework = await CourseProxy.LearningProxy.RequestHomework(0);
                if (homework != null && homework.homeworkItems != null && homework.homeworkItems.Count > 0)
                {
                    HasAlreadySubmitHomework = true;
                }
            }
            // When homework is being edited, no draft is loaded.
            if (!editHomework)
            {
                await GetDraft();
            }
            // The IDE window opens only after the pre-file download and extraction have finished,
            // whether they succeeded or failed.
            await DownPreFile();
            VeryFacade.Instance.ShowWindowAsync("PopupCppNewHardwareCodeIDE.CppNewIDE", new object[] { commonInfo }, false);
        }
        /// <summary>
        /// Builds the cache root under persistentDataPath/python/cache. Free creation shares one
        /// "freeCreation" folder. Otherwise the class and unit folder is created and a
        /// course_scene_calculus leaf is appended: class 7, unit 3, course 12, scene 4, calculus 2
        /// gives .../class_7/unit_3/12_4_2. The leaf folder itself is not created here.
        /// </summary>
        private string GetCacheDirectoryPath()
        {
            string dirPath = Application.persistentDataPath + "/python/cache";

            if ((commonInfo as CPPNewHardwareCommonInfo).isFreeCreation) //自由创作需要区分模板的缓存
            {
                return dirPath + "/freeCreation";
            }
            else
            {
                // Read from the CourseProxy's LearningProxy at call time, so the path follows
                // whichever lesson is current.
                var t = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                var t2 = t.LearningProxy;
                int unitId = t2.UnitId;
                int courseId = t2.CourseId;
                int sceneId = t2.CurrentSceneId;
                int calculusId = t2.CurrentCalculusId;
                int classId = t2.ClassId;
                var tempDir = dirPath + string.Format("/class_{0}/unit_{1}", classId, unitId);
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);
                return tempDir + string.Format("/{0}_{1}_{2}", courseId, sceneId, calculusId);
            }
        }


        //1003提测生产方向上的预置文件支持下载
        private async FSTask DownPreFile()
        {
            string preFileUrl = (commonInfo as CPPNewHardwareCommonInfo).preFileUrl;
            // A null or empty URL skips the whole step: no folder is created and nothing is
            // logged.
            if (!string.IsNullOrEmpty(preFileUrl))
            {
                var url = preFileUrl;
                // CreateDirectory also creates any missing parents, including the free-creation or
                // course leaf folder.
                string dirPath = GetCacheDirectoryPath() + "/prefile";
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                Debug.LogFormat("download prefile file start:{0}", url);
                // The callback only logs the result; success, data and error are read from the
                // loader after the wait below.
                var loader = WwwLoader.StartLoad(url, (ok, resultObject) =>
                {
                    Debug.LogFormat("download prefile file callback:{0}", ok);
                });
                // Polls isCompleted until the load ends.
                await FSTask.When(() => loader.isCompleted);
                if (loader.isSuccess)
                {
                    try
                    {
                        //解压文件
                        using (var input = new MemoryStream(loader.data))
                        {
                            // Entry names are decoded with the GB2312 code page instead of the
                            // archive default.
                            using (ZipArchive archive = new ZipArchive(input, ZipArchiveMode.Read, false, System.Text.Encoding.GetEncoding("GB2312")))
                            {
                                // The trailing slash keeps a sibling folder such as "prefile2"
                                // from passing the StartsWith check below.
                                string baseFullPath = Path.GetFullPath(dirPath + "/");
                                foreach (var entry in archive.Entries)
                                {
                                    // Backslashes are normalised so Windows-style entry paths
                                    // resolve as subfolders.
                                    var fullName = entry.FullName.Replace("\\", "/");
                                    string targetPath = Path.GetFullPath(dirPath + "/" + fullName);
                                    // An entry whose resolved path leaves the prefile folder, for
                                    // example "../x.txt", is logged and skipped.
                                    if (!targetPath.StartsWith(baseFullPath, StringComparison.Ordinal))
                                    {
                                        Debug.LogErrorFormat("UnZip prefile skip entry outside target folder: {0}", entry.FullName);
                                        continue;
                                    }
                                    var targetFileInfo = new FileInfo(targetPath);
                                    // Parent folders are created for every entry, including
                                    // entries that are only directories.
                                    if (!targetFileInfo.Directory.Exists)
                                    {
                                        targetFileInfo.Directory.Create();
                                    }
                                    // Directory entries end in "/", so GetFileName returns an
                                    // empty string and nothing is written for them.
                                    string fileName = Path.GetFileName(fullName);
                                    if (!string.IsNullOrEmpty(fileName))
                                    {
                                        using (var entryStream = entry.Open())
                                        {
                                            using (var ms = new MemoryStream())
                                            {
                                                entryStream.CopyTo(ms);
                                                var bytes = ms.ToArray();
                                                // WriteAllBytes overwrites any file left in the
                                                // cache by an earlier download.
                                                File.WriteAllBytes(targetPath, bytes);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception stops the remaining entries; files already written stay on
                        // disk.
                        Debug.LogErrorFormat(" UnZip prefile exception {0}", e.ToString());
                    }
                }
                else
                {
                    Debug.LogErrorFormat("DownLoad PreFile Fail:{0}:{1}", url, loader.error);
                }
                // The loader is released on both the success path and the failure path.
                loader.Release();
                Debug.LogFormat("download prefile file succ:{0}", dirPath);
            }
        }
        /// <summary>
        /// Runs the base InitConfig first, then layers hardware settings on top. Settings are read
        /// only when config has a non-null questionItem.
        /// </summary>
        protected override void InitConfig(IConfig config)
        {
            base.InitConfig(config);
            if(config != null && config.Has("questionItem"))
            {
                var questionItem = config.Read("questionItem");
                if (questionItem != null)
                {
                    // Defaults to "download" when the key is absent. Any other value, whether
                    // "simulation" or unknown, selects SIMULATION with hardwareMode 1; "download"
                    // gives DOWNLOAD with 2.
                    string hardwareMode = "download";
                    //1003 下载模式下用到 
                    if (questionItem.Has("hardwareMode"))
                    {
                        hardwareMode = questionItem.ReadString("hardwareMode");
                    }
                    // When the key is absent, preFileUrl keeps its previous value and DownPreFile
                    // then does nothing if that value is empty.
                    if (questionItem.Has("preFileUrl"))
                    {
                        (commonInfo as CPPNewHardwareCommonInfo).preFileUrl = questionItem.ReadString("preFileUrl");
                    }
                    if (questionItem.Has("preFileUrlName"))
                    {
                        (commonInfo as CPPNewHardwareCommonInfo).preFileUrlName = questionItem.ReadString("preFileUrlName");
                    }

                    (commonInfo as CPPNewHardwareCommonInfo).codeRunMode = hardwareMode == "download" ? PythonCodeRunMode.DOWNLOAD : PythonCodeRunMode.SIMULATION;
                    (commonInfo as CPPNewHardwareCommonInfo).hardwareMode = hardwareMode == "download" ? 2 : 1;
                    if (questionItem.Has("mainBoardType"))
                    {
                        (commonInfo as CPPNewHardwareCommonInfo).controlBoardType = HardwareManager.Instance.GetBoardName(questionItem.ReadString("mainBoardType"));
                    }
                    (commonInfo as CPPNewHardwareCommonInfo).minVersion = "";


                    // Each device requirement defaults to false when its key is missing.
                    commonInfo.needMicrophone = questionItem.ReadBool("needMicrophone", false);
                    commonInfo.needFaceInput = questionItem.ReadBool("needFaceRecognition", false);
                    commonInfo.needPhoneVisit = questionItem.ReadBool("needMobilePhoneVisit", false);
                    commonInfo.needExpressionRecognition = questionItem.ReadBool("needExpressionRecognition", false);
                }

            }
        }

    }
}
