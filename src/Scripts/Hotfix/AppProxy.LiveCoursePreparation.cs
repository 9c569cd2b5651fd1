/*
 * Prepares a live course for this AppProxy: it loads unit data and its detail info into a fresh
 * CourseData, builds the per-unit download URL list for the current platform, and works out the
 * course graph's key path and branch paths before handing them on for rebuilding. It also tears a
 * course down when leaving, in a fixed order of pausing, shutting the CourseProxy down, and
 * clearing data. Two helpers query WebAPI.Instance for a teacher intro video URL and for the
 * logged-in teacher's id. CourseData, unitUrlData, UnitUrls and CurLiveClassInfo are shared state
 * between these methods and the rest of the partial class.
 */
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Utilites.Network.AdSaaS.Protocol.Def;
using LitJson;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using MortonLiveCourse = Scripts.Hotfix.LiveCourseMorton;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 儿童代码想在数据包内放的数据代理.
    /// </summary>
    public partial class AppProxy : VeryFS.Framework.Runtime.MVC.VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Being async void, callers cannot await it or see its exceptions. The key path is made of
        /// the nodes common to every path from the start node, kept in the first path's order:
        /// paths S→A→B→E and S→A→C→E give the set {S, A, E} and the key path S→A→E.
        /// </summary>
        private async void LiveCourseParseNodeBranch(CourseProxy courseProxy, MortonPlayer player, Course course)
        {
            // Checkpoints are parsed before the path check, so this runs even when the course
            // turns out to have no paths.
            LiveCourseParseNodeCheckpoints(courseProxy, player, course);
            List<List<CourseNode>> list = CourseNode.GetAllPath(course.startNode, null);
            if (list == null || list.Count == 0)
            {
                // After the message box nothing else is parsed; key-node data and branch
                // rebuilding are skipped.
                await UIModule.MsgBoxMultiMian(I18NEx.Str("课包数据异常"), "课包数据异常，请检查课包配置");
                return;
            }
            List<CourseNode> keyPathList;
            if (list.Count > 1)
            {
                // The seed is a new HashSet copied from the first path, so IntersectWith narrows
                // that copy and list[0] itself is not changed.
                var commonNodes = list.Skip(1).Aggregate(new HashSet<CourseNode>(list[0]), (h, path) =>
                {
                    h.IntersectWith(path);
                    return h;
                });
                // The HashSet has no order, so the first path is filtered instead, giving the
                // common nodes in traversal order.
                keyPathList = list[0].Where(node => commonNodes.Contains(node)).ToList();
            }
            else
            {
                // With a single path every node on it counts as a key node.
                keyPathList = list[0];
            }

            list = null;

            if (UnityEngine.Application.isEditor || AppDefines.IsTesting)
            {
                string path = "";
                foreach (var item in keyPathList)
                {
                    path += $"{item.id} -> ";
                }
                // TrimEnd takes a set of characters, so it strips every trailing space, '-' or '>'
                // rather than one " -> " suffix; with numeric ids this leaves the last id intact.
                path = path.TrimEnd(" -> ".ToCharArray());
                UnityEngine.Debug.Log($"[Live Course] [Test Branch] key path: {path}");
            }

            // Collects quiz nodes and branching nodes; a node can be added by both checks, which
            // is why the list is made distinct later.
            var certainOrderNodes = new List<CourseNode>();

            var branchAllPathDic = new Dictionary<int, List<List<CourseNode>>>();
            for (int i = 0; i < keyPathList.Count; ++i)
            {
                CourseNode node = keyPathList[i];
                // Only visible nodes of type Scene go on to the quiz and branch checks.
                if (node.hideInSelectList || node.nodeType != CourseNode.Type.Scene || node.nodeType == CourseNode.Type.Start || node.nodeType == CourseNode.Type.End) continue;

                // 记录有问答的节点
                var ret = LiveCourseNodeIsQuizNode(player, course, node, out _, out _);
                // The two out values are discarded; only whether the node is a quiz node matters
                // here.
                if (ret)
                {
                    certainOrderNodes.Add(node);
                }

                // A node with more than one child is a branch point, and it is ordered even when
                // it is not a quiz node.
                if (node.children.Count > 1)
                {
                    certainOrderNodes.Add(node);

                    // The next key-path node is passed as the second argument, and null for the
                    // last key node; the result is stored under the branch node's id.
                    var branchAllPath = CourseNode.GetAllPath(node, i < keyPathList.Count - 1 ? keyPathList[i + 1] : null);

                    // 标记本分支
                    branchAllPathDic[node.id] = branchAllPath;

                    if (UnityEngine.Application.isEditor || AppDefines.IsTesting)
                    {
                        string branchAllPathStr = "";
                        foreach (var path in branchAllPath)
                        {
                            foreach (var item in path)
                            {
                                branchAllPathStr += $"{item.id} -> ";
                            }
                            branchAllPathStr = branchAllPathStr.TrimEnd(" -> ".ToCharArray());
                            branchAllPathStr += "\n";
                        }
                        UnityEngine.Debug.Log(string.Format("[Live Course] [Test Branch] node {0} all path: {1}", node.id, branchAllPathStr));
                    }
                }
            }

            // Distinct keeps the first occurrence of each node, so the order of the key path is
            // preserved.
            certainOrderNodes = certainOrderNodes.Distinct().ToList();

            // 设置分支数据
            LiveCourseParseKeyNodesData(courseProxy, player, course, keyPathList, branchAllPathDic);

            // 分支重新编排
            LiveCourseRebuildBranchCourse(courseProxy, player, course, keyPathList, certainOrderNodes);
        }

        /// <summary>
        /// Picks the package folder name: "MacOS" maps to "Mac", and a low-memory device adds
        /// "_Mini". For example, a low-memory device on platform "Android" asks for "Android_Mini"
        /// and falls back to "Android" if that yields no packages.
        /// </summary>
        private async FSTask PrepareWebGlDownload(CourseProxy courseProxy, UnitItemMoton unitData)
        {
            UnitItemDetailInfo detailInfo = unitData.detailInfo;
            // Returns without touching unitUrlData while courseProxy reports a download in
            // progress.
            if (courseProxy.Downloading) { return; }

            var platformName = "MacOS" == ResourceModule.PlatformName ? "Mac" : ResourceModule.PlatformName;
            if (DeviceInfo.LowMemoryDevice)
            {
                platformName += "_Mini";
            }
            var mortonPack = detailInfo.GetMortonPackagePathes(platformName);
            // The fallback runs only when the mini name gave zero packages; it is logged as an
            // error so missing low-spec packages are visible.
            if (mortonPack.Count == 0 && platformName.EndsWith("_Mini"))
            {
                // 说明没有迷你课包数据 使用原始的课包数据
                platformName = "MacOS" == ResourceModule.PlatformName ? "Mac" : ResourceModule.PlatformName;
                mortonPack = detailInfo.GetMortonPackagePathes(platformName);
                HotLog.Error($"platformName={platformName} levelId={unitData.levelId} templateId={unitData.templateId} 没有低配课包 使用高配课包代替");
            }
            HotLog.Debug($"download Count={mortonPack.Count},platformName={platformName}");
            // Cleared before refilling so entries from a previously prepared unit do not remain.
            unitUrlData.Clear();
            for (int i = 0; i < mortonPack.Count; i++)
            {
                ChapterUrlData item = ChapterUrlData.Creat(mortonPack[i].arrangementId, mortonPack[i].url);
                unitUrlData.Add(item);
                UnityEngine.Debug.Log($"[Live Course] Init download url. arrangementId: {item.arrangementID}  url: {item.chapterUrl ?? ""}");
                // Each entry needs a positive arrangement id and a non-empty URL; the first bad
                // one shows a message and returns, leaving earlier entries in unitUrlData and
                // skipping SetLearningUnitDetailItem.
                if (item.arrangementID <= 0 || string.IsNullOrEmpty(item.chapterUrl))
                {
                    await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("CourseBundleError") + $",UnitId:{detailInfo.id} arrangementId:{item.arrangementID}");
                    return;
                }
            }

            // Reached only when every package entry passed the check.
            SetLearningUnitDetailItem(detailInfo);
        }
        
        /// <summary>
        /// 准备想态动画课程.
        /// </summary>
        private async FSTask PrepareMortonCourse(MortonLiveCourse.learningData learningData)
        {
            // Loads unit data, then detail info, then stores the learning data; any exception is
            // logged and swallowed, so isMortonInitialed is only set when all steps succeed.
            try
            {
                // CourseData is replaced before any request, so a failed preparation still leaves
                // a new, empty CourseData behind.
                CourseData = new CourseData();
                UnityEngine.Debug.Log($"[Live Course] PrepareMortonCourse  userId: {UserId}. useT0: {WebAPI.UseT0}.  course info - [ subjectId: {learningData.subjectId}, templateId: {learningData.templateId}, levelId: {learningData.levelId}, unitId: {learningData.unitId} ]");
                var subjectId = learningData.subjectId;
                var templateId = learningData.templateId;
                var levelId = learningData.levelId;
                var unitId = learningData.unitId;
                UnitItemMoton mortonData = await LiveCourseReqRoomUnitData(subjectId, templateId, levelId, unitId);

                if (mortonData == null)
                {
                    UnityEngine.Debug.LogError($"[Live course]  Req unit data failed! subjectId: {subjectId}, templateId: {templateId}, levelId: {levelId}, unitId: {unitId}");
                    return;
                }

                // Regular-class students fetch detail info with the ids from learningData;
                // everyone else uses the ids returned in mortonData.
                if (CurLiveClassInfo.isRegularClassLive && isStudent)
                {
                    mortonData.detailInfo = await GetUnitItemDetailInfo(subjectId, templateId, levelId, unitId, mortonData.categoryId);
                }
                else
                {
                    mortonData.detailInfo = await GetLiveRoomUnitItemDetailInfo(mortonData.subjectId, mortonData.templateId, mortonData.levelId, mortonData.unitId, mortonData.categoryId);
                }

                // A missing detail info only shows a message and logs; learning data and
                // isMortonInitialed are left untouched.
                if (mortonData.detailInfo == null)
                {
                    await UIModule.MsgBoxMultiMian("服务器数据异常", "Unit:" + unitId + " 数据异常, 请联系指导老师");
                    UnityEngine.Debug.LogError($"[Live course] Get regular unit detail info failed! subjectId: {subjectId}, templateId: {templateId}, levelId: {levelId}, unitId: {unitId}");
                }
                else
                {
                    //录播课时post接口改为 获取课堂的状态信息
                    SetLiveCourseLearningData(subjectId, templateId, levelId, unitId, mortonData);
                    if (isStudent)
                    {
                        // Only students get the live-stream chapter and its neighbour filled in;
                        // the chapter id must be set first because both lookups use it.
                        CurLiveClassInfo.ChapterId = mortonData.detailInfo.GetLiveStreamChapterId();
                        CurLiveClassInfo.Chapter = mortonData.detailInfo.GetChapter(CurLiveClassInfo.ChapterId);
                        CurLiveClassInfo.NextChapter = mortonData.detailInfo.GetNextChapter(CurLiveClassInfo.ChapterId);
                    }
                    isMortonInitialed = true;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[Live course] Fill live course unit data exception: {e}");
            }
        }
        
        /// <summary>
        /// Drops the per-course URL lists and the student intro data, then clears CourseData.
        /// Calling it again after CourseData is null does nothing.
        /// </summary>
        /// <summary>The download urls of the live course's units, by unit id.</summary>
        public Dictionary<int, UnitUrlData> UnitUrls = new Dictionary<int, UnitUrlData>();

        public void DisposeMortonLiveCourseData()
        {
            // The whole body is gated on CourseData, so URL lists are kept when no CourseData
            // exists.
            if (CourseData != null)
            {
                if (UnitUrls != null)
                    UnitUrls.Clear();
                if (unitUrlData != null)
                {
                    unitUrlData.Clear();
                }
                if (CourseData.StudentVideoSetup != null)
                    CourseData.StudentVideoSetup = null;
                if (CourseData.StudentSoCalculusIntroduce != null)
                    CourseData.StudentSoCalculusIntroduce = null;
                if (CourseData.StudentDragIntroduce != null)
                {
                    CourseData.StudentDragIntroduce = null;
                }
                if (CourseData.StudentWordContinueIntroduce != null)
                {
                    CourseData.StudentWordContinueIntroduce = null;
                }
                if (CourseData.StudentVoiceMemoIntroduce != null)
                {
                    CourseData.StudentVoiceMemoIntroduce = null;
                }
                if (CourseData.StudentMemoryPlusIntroduce != null)
                {
                    CourseData.StudentMemoryPlusIntroduce = null;
                }
                if (CourseData.StudentMemoryGridIntroduce != null)
                {
                    CourseData.StudentMemoryGridIntroduce = null;
                }
                if (CourseData.StudentSituationCreationOddEven != null)
                {
                    CourseData.StudentSituationCreationOddEven = null;
                }
                if (CourseData.StudentStudentSituationCreationOne != null)
                {
                    CourseData.StudentStudentSituationCreationOne = null;
                }
                if (CourseData.StudentStudentSituationCreationGuessNumber != null)
                {
                    CourseData.StudentStudentSituationCreationGuessNumber = null;
                }
                if (CourseData.StudentChatVideo != null)
                {
                    CourseData.StudentChatVideo = null;
                }
                if (CourseData.StudentImageGrid != null)
                {
                    CourseData.StudentImageGrid = null;
                }
                if (CourseData.StudentProgramFillInTheBlankIntroduce != null)
                {
                    CourseData.StudentProgramFillInTheBlankIntroduce = null;
                }
                // CourseData itself is dropped last, after its intro fields have been cleared.
                CourseData = null;
            }
        }

        /// <summary>
        /// Leaving marks the user out of the course, closes windows and pauses video, waits 200 ms,
        /// shuts the CourseProxy down, clears data, and finally notifies the course state reset. On
        /// an exception the multi-window disposal and the notification are skipped, but the data
        /// cleanup is repeated.
        /// </summary>
        async FSTask LeaveCourse(bool disposeMultiWindow, bool disposeMortonLiveCourse)
        {
            UnityEngine.Debug.Log($"[Live Course] Leave course start. disposeMultiWindow: {disposeMultiWindow}, disposeMortonLiveCourse: {disposeMortonLiveCourse}");
            // Cleared first, so it is false even if a later step throws.
            isInMortonCourse = false;
            CourseProxy courseProxy = null;
            try
            {
                courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                if (courseProxy != null)
                {

                    if (courseProxy.Player != null)
                    {
                        // Window closing and video pausing only happen when the proxy still has a
                        // Player.
                        Facade.SendNotificationImmediately("CLOSE_JUMP_WINDOW", null);

                        // 进入退出 只出现在课堂中 主动销毁window
                        if (learningData.subjectId == 19)
                        {
                            VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("PYTHON_IDE_DESTROY");
                        }
                        courseProxy.Player.SetVideoPaused(true);
                    }

                    // The delay and shutdown run for any retrieved CourseProxy, with or without a
                    // Player.
                    await FSTask.Delay(200);
                    await courseProxy.Shutdown(false);
                }

                // Morton course data is cleared only on request, while the static live-course data
                // is always cleared.
                if (disposeMortonLiveCourse)
                    DisposeMortonLiveCourseData();

                DisposeLiveCourseStaticdata();

                if (disposeMultiWindow)
                    await MortonMultiWindowUtils.DiposeMultiWinodw();
                //重置网页课堂状态
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately("EVT_LIVE_UPDATE_MORTON_COURSE_STATE", null);

                UnityEngine.Debug.Log($"[Live Course] Leave course end.");
            }
            catch (Exception e)
            {
                // The catch path repeats the flag reset and data cleanup so a failed shutdown
                // still leaves the course data released.
                UnityEngine.Debug.LogError($"[Live Course] Leave course exception end. msg: {e.Message}  stack trace: {e.StackTrace}");
                isInMortonCourse = false;
                if (disposeMortonLiveCourse)
                    DisposeMortonLiveCourseData();

                DisposeLiveCourseStaticdata();
            }
            courseProxy = null;
        }

        /// <summary>
        /// Returns the "videoUrl" value as a string, or an empty string when classId is 0, the
        /// request reports an error, the key is missing or null, or an exception is thrown.
        /// </summary>
        public async FSTask<string> GetSceneVideoResAsync(int classId, int unitSequence, int courseLevel)
        {
            try
            {
                if (classId == 0)
                {
                    return string.Empty;
                }
                WebAPI api = WebAPI.Instance;
                await api.GetTeacherIntroVideo(classId, unitSequence, courseLevel);
                // An errorCode of 0 is treated as success here, and the payload is read from the
                // "data" field.
                if (api.errorCode == 0 && api.requestedData != null)
                {
                    JsonData data = api.requestedData["data"];

                    if (data != null && data.ContainsKey("videoUrl"))
                    {
                        // ContainsKey can be true while the stored value is a JSON null, so the
                        // value is checked separately.
                        if (null != data["videoUrl"])
                        {
                            return data["videoUrl"].ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[Live course] GetSceneVideoResAsync exception: {e}");
            }

            return string.Empty;
        }

        /// <summary>
        /// 是否体验当前用户
        /// </summary>
        /// <param name="staffUserId">教师的userid(实际上是staff-user-id)</param>
        /// <returns></returns>
        public async FSTask<bool> IsCurrentUserStaff(long staffUserId)
        {
            // Compares the given id with the logged-in teacher's userId. If the request fails,
            // teacherId stays 0, so the result is true only when staffUserId is also 0.
            WebAPI api = WebAPI.Instance;
            await api.GetTeacherLogin();
            JsonData data;
            long teacherId = 0;
            if (api.errorCode == (int)NetworkRequestError.NRE_NoError)
            {
                data = api.requestedData["data"];
                // LitJson keeps a small number as int and a larger one as long, so the stored
                // type is checked and an int is read as int first and then widened.
                teacherId = data["userId"].IsLong ? (long)data["userId"] : (long)(int)data["userId"];
            }
            return staffUserId == teacherId;
        }

    }

}
