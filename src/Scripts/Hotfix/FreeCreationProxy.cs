/*
 * Caches, per creation type, lists of the user's own works and of other users' works fetched
 * through WebAPI, and sends facade notifications so views can redraw after each fetch or change.
 * Request methods fill the dictionaries, and getters hand out the live lists.
 * SubmitFreeCreationWork uploads a project file and an optional screenshot, commits the work, then
 * drives the result popup and the scene change. The Cur* fields carry the type and the work the
 * user entered, and submit reads CurFreeCreationType and CurEnterMineFreeCreation, so these must
 * be set before it runs. Most network failures show a message box and are logged rather than
 * rethrown.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;
using System;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using Scripts.Application;
using LitJson;
using Dravilix.Morton3D.Player;
using Scripts.Brush;

namespace Scripts.Hotfix
{
    public class FreeCreationProxy : VeryProxy
    {
        public const string Name = "FreeCreationProxy";
        /// <summary>
        /// The new modifier hides the base constant, so NAME, Name, ProxyName and the key that
        /// Instance retrieves are all the same string.
        /// </summary>
        public new const string NAME = Name;
        /// <summary>The registered FreeCreationProxy (null before it is registered).</summary>
        public static FreeCreationProxy Instance => VeryFacade.Instance.RetrieveProxy(Name) as FreeCreationProxy;
        public override string ProxyName { get; } = Name;

        /// <summary>
        /// When false, the ScratchHardware mine list gets the parameterless placeholder item the
        /// first time its list is created, as the Cpp list does.
        /// </summary>
        public bool OpenHardwareTemplate = true; //是否开启硬件模版作品

        //自由创作相关字段
        private Dictionary<HomepageCreationModel.Type, List<FreeCreationOtherListItem>> m_other_list = new Dictionary<HomepageCreationModel.Type, List<FreeCreationOtherListItem>>();
        /// <summary>
        /// The length of each mine list decides which page the next fetch requests, so removing
        /// entries shifts the next page number.
        /// </summary>
        private Dictionary<HomepageCreationModel.Type, List<FreeCreationMineListItem>> m_mine_list = new Dictionary<HomepageCreationModel.Type, List<FreeCreationMineListItem>>();
        /// <summary>
        /// Holds the realtime seconds of the last successful other-list fetch. The 0 set on first
        /// use lets a fetch run once more than ten seconds have passed since startup.
        /// </summary>
        private Dictionary<HomepageCreationModel.Type, float> m_other_list_time = new Dictionary<HomepageCreationModel.Type, float>(); //请求时间
        private Dictionary<HomepageCreationModel.Type, bool> m_mine_list_red = new Dictionary<HomepageCreationModel.Type, bool>(); //自由创作红点显示
        /// <summary>
        /// Holds the server totalCount per type and is stored only when the response includes it.
        /// GetWorksTotalCount returns 0 for types never fetched.
        /// </summary>
        private Dictionary<HomepageCreationModel.Type, int> m_mine_total_count = new Dictionary<HomepageCreationModel.Type, int>(); //作品总数量
        public int CurFreeCreationIndex = 0; //自由创作界面跳转

        public HomepageCreationModel.Type CurFreeCreationType;
        public FreeCreationMineListItem CurEnterMineFreeCreation;
        public FreeCreationOtherListItem CurEnterOtherFreeCreation;
        public HomepageCreationModel CurCreationModel;

        /// <summary>
        /// RequestFreeCreationTypeList fills this with fixed true values. GetFreeCreationType
        /// reports false for any type that is absent, which includes Cpp.
        /// </summary>
        private Dictionary<HomepageCreationModel.Type, bool> m_type_list = new Dictionary<HomepageCreationModel.Type, bool>(); //自由创作类型开关修改

        /// <summary>
        /// Maps a subject id to the course group ids the server reported as enabled.
        /// RequestCourseGroups rebuilds it per subject and HaveCourseGroup reads it.
        /// </summary>
        private Dictionary<int, List<int>> mCourseGroupsMap = new Dictionary<int, List<int>>();

        /// <summary>
        /// Asks the server which course groups are enabled for a subject and replaces that
        /// subject's list. The data object is keyed by group id strings with boolean values, so
        /// {"3":true,"5":false} leaves the list as [3]. The list is cleared only after a zero error
        /// code, so a call that returns an error code keeps the previous groups.
        /// </summary>
        public async FSTask RequestCourseGroups(long userId, int subjectId)
        {
            WebAPI webAPI = WebAPI.Instance;
            try
            {
                await webAPI.RequestFreeCreationTypeList(userId, subjectId);
                if (webAPI.errorCode == 0)
                {
                    if (mCourseGroupsMap.ContainsKey(subjectId))
                    {
                        mCourseGroupsMap[subjectId].Clear();
                    }
                    else
                    {
                        mCourseGroupsMap.Add(subjectId, new List<int>());
                    }
                    var dataBody = webAPI.requestedData["data"];
                    if (dataBody?.Keys != null && dataBody.Keys.Count > 0)
                    {
                        foreach (var key in dataBody.Keys)
                        {
                            // The bool cast throws on a non-boolean value and int.Parse throws on
                            // a non-numeric key. Either one lands in the catch with the keys read
                            // earlier already added.
                            var enable = (bool)dataBody[key];
                            if (enable)
                            {
                                mCourseGroupsMap[subjectId].Add(int.Parse(key));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await UIModule.MsgBox("网络错误", "请求数据自由创作数据失败,请检查网络");
                Debug.LogFormat("RequestCourseGroups Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Returns false when the subject was never fetched, so RequestCourseGroups must run first
        /// for a true answer.
        /// </summary>
        public bool HaveCourseGroup(int subjectId, int courseGroup)
        {
            return mCourseGroupsMap.ContainsKey(subjectId) &&
                   mCourseGroupsMap[subjectId].Contains(courseGroup);
        }

        //请求自由创作类型列表
        public async FSTask RequestFreeCreationTypeList()
        {
            WebAPI webAPI = WebAPI.Instance;
            try
            {
                // No request is sent here: the four listed types are switched on locally. Clearing
                // first keeps Add from throwing with a duplicate key on a second call.
                m_type_list.Clear();
                m_type_list.Add(HomepageCreationModel.Type.Scratch, true);
                m_type_list.Add(HomepageCreationModel.Type.ScratchHardware, true);
                m_type_list.Add(HomepageCreationModel.Type.PythonHardware, true);
                m_type_list.Add(HomepageCreationModel.Type.Python, true);
            }
            catch (Exception e)
            {
                await UIModule.MsgBox("网络错误", "请求数据自由创作数据失败,请检查网络");
                Debug.LogFormat("RequestFreeCreationOtherList Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Both Python types share subject 2, so the category value that callers compute is what
        /// tells them apart. Cpp maps to 3, and any type not listed yields -1.
        /// </summary>
        public int CreationTypeToSubjectId(HomepageCreationModel.Type creationType)
        {
            switch (creationType)
            {
                case HomepageCreationModel.Type.Scratch:
                    return 1;
                case HomepageCreationModel.Type.ScratchHardware:
                    return 11;
                case HomepageCreationModel.Type.Python:
                case HomepageCreationModel.Type.PythonHardware:
                    return 2;
                case HomepageCreationModel.Type.Cpp:
                    return 3;
            }
            return -1;
        }

        /// <summary>
        /// Refreshes the other-users list for a type when the cached list is empty or more than ten
        /// seconds old. It always sends EVENT_FREE_CREATION_OTHER_LIST_UPDATE, even when no request
        /// was made or the request failed, so listeners read whatever is cached. Being async void,
        /// it cannot be awaited, and callers wait for the notification instead.
        /// </summary>
        public async void RequestFreeCreationOtherList(HomepageCreationModel.Type creationType)
        {
            if (!m_other_list.ContainsKey(creationType))
            {
                m_other_list.Add(creationType, new List<FreeCreationOtherListItem>());
            }

            if (m_other_list_time.ContainsKey(creationType) == false)
            {
                m_other_list_time.Add(creationType, 0);
            }

            // With the last fetch at 100 s, a call at 105 s reuses the cache and a call at 111 s
            // fetches again.
            if ((m_other_list[creationType].Count == 0) || (Time.realtimeSinceStartup - m_other_list_time[creationType] > 10))
            {
                WebAPI webAPI = WebAPI.Instance;
                try
                {
                    // Category 2 marks PythonHardware, 1 marks plain Python and 0 marks every
                    // other type. The mine-list fetch and submit compute the same mapping.
                    int category = creationType == HomepageCreationModel.Type.PythonHardware
                        ? 2
                        : creationType == HomepageCreationModel.Type.Python
                            ? 1
                            : 0;
                    int subjectId = CreationTypeToSubjectId(creationType);
                    // The leading argument is 0 here, whereas the mine-list request passes
                    // appProxy.UserId.
                    await webAPI.RequestFreeCreationOtherList(0, subjectId, category);
                    if (webAPI.errorCode == 0)
                    {
                        var dataBody = webAPI.requestedData["data"];
                        // A missing or empty data array keeps the previous items instead of
                        // clearing them, yet the timestamp below is still refreshed.
                        if (dataBody != null && dataBody.Count > 0)
                        {
                            m_other_list[creationType].Clear();
                            for (int i = 0; i < dataBody.Count; i++)
                            {
                                FreeCreationOtherListItem item = new FreeCreationOtherListItem(dataBody[i]);
                                m_other_list[creationType].Add(item);
                            }
                        }

                        m_other_list_time[creationType] = Time.realtimeSinceStartup;
                    }
                }
                catch (Exception e)
                {
                    await UIModule.MsgBox("网络错误", "请求数据自由创作数据失败,请检查网络");
                    Debug.LogFormat("RequestFreeCreationOtherList Exception: {0}", e.Message);
                }
            }

            Facade.SendNotification("EVENT_FREE_CREATION_OTHER_LIST_UPDATE");
        }

        /// <summary>
        /// Does a linear scan by Id. It throws KeyNotFoundException if the type has no list yet, so
        /// callers create the entry first.
        /// </summary>
        private bool ExistItem(HomepageCreationModel.Type creationType, int id)
        {
            foreach (var item in m_mine_list[creationType])
            {
                if (item.Id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the next page of the user's works and appends only items whose Id is not already
        /// cached. The page number comes from the cached count: with 32 per page and 40 cached
        /// items, 40 / 32 + 1 requests page 2. A placeholder item counts toward that length for the
        /// types that receive one. The update notification is sent after success or failure.
        /// </summary>
        public async void RequestFreeCreationMineList(HomepageCreationModel.Type creationType)
        {
            WebAPI webAPI = WebAPI.Instance;
            if (!m_mine_list.ContainsKey(creationType))
            {
                m_mine_list.Add(creationType, new List<FreeCreationMineListItem>());
                // The placeholder is looked up by Id 0. GetFreeCreationMineList later strips Id 0
                // entries from a Cpp list that holds exactly one item.
                if ((creationType == HomepageCreationModel.Type.ScratchHardware && OpenHardwareTemplate == false) || creationType == HomepageCreationModel.Type.Cpp)
                {
                    if (!ExistItem(creationType, 0))
                    {
                        m_mine_list[creationType].Add(new FreeCreationMineListItem());
                    }
                }
            }
            try
            {
                // If no AppProxy is registered, appProxy is null and reading UserId throws. The
                // catch below handles that like a network error.
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                int category = creationType == HomepageCreationModel.Type.PythonHardware
                    ? 2
                    : creationType == HomepageCreationModel.Type.Python
                        ? 1
                        : 0;
                var pageSize = 32;
                var page = m_mine_list[creationType].Count / pageSize + 1;
                int subjectId = CreationTypeToSubjectId(creationType);
                await webAPI.RequestFreeCreationMineList(appProxy.UserId, subjectId, category, page, pageSize);
                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    var dataBody = data["homeworks"];
                    if (dataBody != null && dataBody.Count > 0)
                    {
                        for (int i = 0; i < dataBody.Count; i++)
                        {
                            FreeCreationMineListItem item = new FreeCreationMineListItem(dataBody[i]);
                            if (!ExistItem(creationType, item.Id))
                            {
                                m_mine_list[creationType].Add(item);
                            }
                        }
                    }
                    // totalCount is read from the page wrapper, not from the homeworks array. It
                    // persists across pages until ClearFreeCreation.
                    if (data.ContainsKey("totalCount"))
                    {
                        m_mine_total_count[creationType] = (int)data["totalCount"];
                    }
                }
            }
            catch (Exception e)
            {
                await UIModule.MsgBox("网络错误", "请求数据自由创作数据失败,请检查网络");
                Debug.LogFormat("RequestFreeCreationMineList Exception: {0}", e.Message);
            }

            Facade.SendNotification("EVENT_FREE_CREATION_MINE_LIST_UPDATE");
        }

        /// <summary>
        /// Sends the update or delete for one of the user's works. On a zero error code the item is
        /// removed from the cached list whether delete was true or false, and then the mine-list
        /// notification fires. A type with no cached list throws into the catch.
        /// </summary>
        public async void RequestUpdateFreeCreationMineItem(HomepageCreationModel.Type creationType, FreeCreationMineListItem item, bool delete = false)
        {
            WebAPI webAPI = WebAPI.Instance;
            try
            {
                await webAPI.UpdateFreeCreation(item.Id, delete);
                if (webAPI.errorCode == 0)
                {
                    m_mine_list[creationType].Remove(item);
                    Facade.SendNotification("EVENT_FREE_CREATION_MINE_LIST_UPDATE");
                }
            }
            catch (Exception e)
            {
                await UIModule.MsgBox("网络错误", "删除自由创作作品失败,请检查网络");
                Debug.LogFormat("RequestFreeCreationMineList Exception: {0}", e.Message);
            }
        }

        /// <summary>
        /// Appends without any duplicate check, unlike the mine-list fetch, which skips Ids it
        /// already holds. AddMineListItem below behaves the same way.
        /// </summary>
        public void AddOtherListItem(HomepageCreationModel.Type creationType, FreeCreationOtherListItem _item)
        {
            if (m_other_list.ContainsKey(creationType))
            {
                m_other_list[creationType].Add(_item);
            }
            else
            {
                List<FreeCreationOtherListItem> item_list = new List<FreeCreationOtherListItem>();
                item_list.Add(_item);
                m_other_list.Add(creationType, item_list);
            }
        }

        public void AddMineListItem(HomepageCreationModel.Type creationType, FreeCreationMineListItem _item)
        {
            if (m_mine_list.ContainsKey(creationType))
            {
                m_mine_list[creationType].Add(_item);
            }
            else
            {
                List<FreeCreationMineListItem> item_list = new List<FreeCreationMineListItem>();
                item_list.Add(_item);
                m_mine_list.Add(creationType, item_list);
            }
        }

        /// <summary>
        /// Returns the live cached list, not a copy, so a caller's edits change the cache. Returns
        /// null until the type is first requested or added.
        /// </summary>
        public List<FreeCreationOtherListItem> GetFreeCreationOtherList(HomepageCreationModel.Type creationType)
        {
            if (m_other_list.ContainsKey(creationType))
                return m_other_list[creationType];
            else
                return null;
        }

        /// <summary>
        /// For Cpp, a list holding exactly one item loses any item with Id 0. The lone placeholder
        /// therefore vanishes the first time the list is read this way.
        /// </summary>
        public List<FreeCreationMineListItem> GetFreeCreationMineList(HomepageCreationModel.Type creationType)
        {
            if (m_mine_list.ContainsKey(creationType))
            {
                if (creationType == HomepageCreationModel.Type.Cpp)
                {
                    if (m_mine_list[creationType].Count == 1)
                    {
                        m_mine_list[creationType].RemoveAll(item => item.Id == 0);
                    }                    
                }
                return m_mine_list[creationType];              
            }
            else
                return null;
        }

        /// <summary>
        /// The index is not range-checked: an out-of-range index throws
        /// ArgumentOutOfRangeException, while an unknown type returns null.
        /// </summary>
        public FreeCreationOtherListItem GetFreeCreationOtherItem(HomepageCreationModel.Type creationType, int _index)
        {
            if (m_other_list.ContainsKey(creationType))
                return m_other_list[creationType][_index];
            else
                return null;
        }

        public FreeCreationMineListItem GetFreeCreationMineItem(HomepageCreationModel.Type creationType, int _index)
        {
            if (m_mine_list.ContainsKey(creationType))
                return m_mine_list[creationType][_index];
            else
                return null;
        }

        /// <summary>
        /// Uploads the project bytes, then the screenshot if one is given, then commits the work.
        /// Any empty upload URL, nonzero error code or exception routes to
        /// _reSubmitFreeCreationWork, which offers a retry. The work id sent is
        /// CurEnterMineFreeCreation's Id, or 0 when none is set, and CurFreeCreationType decides
        /// subject, category and language.
        /// </summary>
        public async void SubmitFreeCreationWork(string fileExt, byte[] homeworkData, byte[] _tex, string _title,
            Func<string, IQuestionAnswer> answerBuilder, string _status, string _boardType, bool _tips = true)
        {
            try
            {
                AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                WebAPI webAPI = WebAPI.Instance;
                var url = await webAPI.UploadToOss(appProxy.UserId, homeworkData, fileExt, "/appUploads",
                    sceneId: MultiCdnUpload.SceneId.Project);
                if (string.IsNullOrWhiteSpace(url))
                {
                    _reSubmitFreeCreationWork(_status);
                    return;
                }
                
                HotLog.LogTrack("SubmitFreeCreationWork", "url " + url);

                string texurl;
                if (_tex != null) //有截图数据
                {
                    texurl = await webAPI.UploadToOss(appProxy.UserId, _tex, ".jpg", "/appUploads",
                        sceneId: MultiCdnUpload.SceneId.OnlineClass);
                    if (string.IsNullOrWhiteSpace(texurl))
                    {
                        _reSubmitFreeCreationWork(_status);
                        return;
                    }
                        
                    Debug.LogFormat("tex url {0}", texurl);
                }
                else
                {
                    // Without a screenshot, the board type string goes into the cover field.
                    // GetCoverImg can then match such a string by substring when the cover is
                    // shown.
                    texurl = _boardType;
                }
                
                var paidCharacterIdStr = "";
                var language = "Scratch3";
                var category = CurFreeCreationType == HomepageCreationModel.Type.PythonHardware
                    ? 2
                    : CurFreeCreationType == HomepageCreationModel.Type.Python
                        ? 1
                        : 0;
                // Python types send language Python and no paid character ids. All other types
                // keep Scratch3 and collect ids from ScratchIDEProxy.
                if (CurFreeCreationType == HomepageCreationModel.Type.PythonHardware ||
                    CurFreeCreationType == HomepageCreationModel.Type.Python)
                {
                    language = "Python";
                }
                else
                {
                    paidCharacterIdStr = ScratchIDEProxy.GetPaidCharacterIds();
                }

                int subjectId = CreationTypeToSubjectId(CurFreeCreationType);
                await webAPI.CommitFreeCreation(1, _status, appProxy.UserId, url, subjectId,
                    "GAMEPAD",
                    CurEnterMineFreeCreation == null ? 0 : CurEnterMineFreeCreation.Id,
                    _title, language, texurl, paidCharacterIdStr, category);

                if (webAPI.errorCode == 0)
                {
                    var data = webAPI.requestedData["data"];
                    // With _tips false, every popup is skipped and control goes straight back to
                    // the main scene. A DRAFT save with tips shows the saved popup and stays in
                    // the current scene.
                    if (_tips)
                    {
                        if (_status == "DRAFT")
                        {
                            Facade.SendNotification("EVENT_UPLOAD_END");
                            Facade.ShowWindowAsync("PopupUploadResult.Morton", 0); //保存完成
                        }
                        else
                        {
                            // Only subject 1 gets a link for the finish popup. The link is the
                            // server's mpurl when it is non-empty; otherwise it is built from the
                            // returned id on the testing or production host.
                            if (subjectId == 1)
                            {
                                string mpurl;
                                if (data.ContainsKey("mpurl") && !string.IsNullOrEmpty(data.ReadString("mpurl", "")))
                                {
                                    mpurl = data.ReadString("mpurl", "");
                                }
                                else
                                {
                                    var host = "https://m.company.example";
                                    if (WebAPI.IsTesting)
                                        host = "https://m.testing.company.example";
                                    
                                    mpurl = string.Format("{0}/fe-wx-pub/homeworks-detail/{1}?from=u3d-qrcode",
                                        host, data.ReadInt("id", 0));
                                }

                                Debug.LogFormat("二维码={0}", mpurl);
                                await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", mpurl, 1); //发布完成
                            }
                            else
                            {
                                await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", null, 2); //发布完成
                            }

                            Facade.SendNotification("EVENT_UPLOAD_END");
                            SendNotification("CLOSE_IM_VIEW");
                            // The scene change is awaited before NavigateBack, so navigation runs
                            // only after the main scene has loaded.
                            await AppModule.ChangeSceneAsync("main");
                            VeryFacade.Instance.NavigateBack();
                        }
                    }
                    else
                    {
                        Facade.SendNotification("EVENT_UPLOAD_END");
                        SendNotification("CLOSE_IM_VIEW");
                        await AppModule.ChangeSceneAsync("main");
                        VeryFacade.Instance.NavigateBack();
                    }

                    // A first submit stores the response as the current work, so later saves in
                    // the same session send its Id instead of 0. It also sets the red dot for the
                    // type.
                    if (CurEnterMineFreeCreation == null)
                    {
                        Debug.LogFormat("创建新的自由创作作品{0}", CurFreeCreationType);
                        CurEnterMineFreeCreation = new FreeCreationMineListItem(data);
                        SetFreeCreationMineRedTips(CurFreeCreationType, true);
                    }
                }
                else
                {
                    _reSubmitFreeCreationWork(_status);
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("SubmitFreeCreationWork error {0}",e);
                _reSubmitFreeCreationWork(_status);
            }
        }

        /// <summary>
        /// Ends the upload state first, then asks the user. A result of 1 broadcasts
        /// EVENT_FREE_CREATION_REUPLOAD with the original status, so a listener can repeat the
        /// submit.
        /// </summary>
        public async void _reSubmitFreeCreationWork(string _status)
        {
            Facade.SendNotification("EVENT_UPLOAD_END");
            int ret = await UIModule.MsgBox("失败", "保存失败，是否重新保存？", MsgBoxType.OkCancel);
            if(ret == 1)
            {
                Facade.SendNotification("EVENT_FREE_CREATION_REUPLOAD", _status);
            }
        }

        /// <summary>
        /// Drops all cached lists, timestamps, red dots and totals, so the next mine fetch asks for
        /// page 1 and the next other-list fetch always runs. m_type_list and mCourseGroupsMap are
        /// kept.
        /// </summary>
        public void ClearFreeCreation()
        {
            ClearFreeCreationTime();
            m_other_list.Clear();
            m_mine_list.Clear();
            m_mine_list_red.Clear();
            m_mine_total_count.Clear();
        }

        public void ClearFreeCreationTime()
        {
            m_other_list_time.Clear();
        }

        /// <summary>
        /// Inserts or overwrites the flag. Types never set read back as false through
        /// GetFreeCreationMineRedTips.
        /// </summary>
        public void SetFreeCreationMineRedTips(HomepageCreationModel.Type creationType, bool _red)
        {
            if (m_mine_list_red.ContainsKey(creationType))
            {
                m_mine_list_red[creationType] = _red;
            }
            else
                m_mine_list_red.Add(creationType, _red);
        }

        public bool GetFreeCreationMineRedTips(HomepageCreationModel.Type creationType)
        {
            if (m_mine_list_red.ContainsKey(creationType))
                return m_mine_list_red[creationType];
            else
                return false;
        }

        public bool GetFreeCreationType(HomepageCreationModel.Type creationType)
        {
            if (m_type_list.ContainsKey(creationType))
                return m_type_list[creationType];
            else
                return false;
        }

        /// <summary>
        /// Resolves a cover to a displayable path. An empty cover becomes a subject default
        /// (subject 2 with category 1, or subject 3) or else the generic None image. A value
        /// containing http or starting with texture/ is returned unchanged, and anything else is
        /// matched by substring. The order matters because the checks overlap: controlBoardMinipro
        /// must be tested before controlBoardMini, and the bare controlBoard test comes after every
        /// more specific board name.
        /// </summary>
        public static string GetCoverImg(int subjectId, int category, string _cover)
        {
            if (subjectId == 2 && category == 1) //小熊猫python
            {
                if (string.IsNullOrEmpty(_cover))
                    return "texture/python/default_cover.png";
            }
            else if (subjectId == 3)
            {
                if (string.IsNullOrEmpty(_cover))
                    return "texture/cpp/default_cover.png";
            }

            if (string.IsNullOrEmpty(_cover))
                return "texture/hardware/images/None.png";
            else if (_cover.Contains("http") || _cover.StartsWith("texture/"))
                return _cover;
            else
            {
                if (_cover.Contains("controlBoardAlphaPiOne")) //四驱车
                    return "texture/hardware/images/AlphaPiOne.png";
                else if (_cover.Contains("controlBoardMinipro") ||
                         _cover.Contains("MINIL"))
                    return "texture/hardware/images/DravilixMiniP.png";
                else if (_cover.Contains("controlBoardMini"))
                    return "texture/hardware/images/AlphaPiMiniCar.png";
                else if (_cover.Contains("controlBoardOneS"))
                    return "texture/hardware/images/AlphaPiOneS.png";
                else if (_cover.Contains("controlBoardZeroPlus"))
                    return "texture/hardware/images/AlphaPiZeroPlus.png";
                else if (_cover.Contains("controlBoardAlphaPiZeroS"))
                    return "texture/hardware/images/AlphaPiZeroS.png";
                else if (_cover.Contains("controlBoardGenie"))
                    return "texture/hardware/images/DravilixGenie.png";
                else if (_cover.Contains("controlBoard"))
                    return "texture/hardware/images/AlphaPiZero.png";
                else if (_cover.ToLower().Contains("aidog"))
                    return "texture/hardware/images/DravilixDog.png";
                else if (_cover.Contains("liteAir"))
                    return "texture/hardware/images/LiteAir.png";
                else if (_cover.ToLower().Contains("dravilix_ai") || _cover.ToLower().Contains("hetaoai"))
                    return "texture/hardware/images/DravilixAI.png";
                else
                    return "texture/hardware/images/None.png";
            }
        }

        /// <summary>
        /// Loads the bundled hardware JSON on each call and parses it. Returns null when the asset
        /// is not a TextAsset, while malformed text throws from JsonMapper to the caller.
        /// </summary>
        public async FSTask<JsonData> GetHardwareConfig()
        {
            AssetLoader loader = AssetLoader.StartLoad("json/hardware.json");
            object asset = await loader.WaitForCompletion();
            TextAsset textAsset = asset as TextAsset;
            if (textAsset != null)
            {
                return JsonMapper.ToObject(textAsset.text);
            }
            return null;
        }

        /// <summary>
        /// Returns 0 until a mine-list response has carried totalCount for the type.
        /// </summary>
        public int GetWorksTotalCount(HomepageCreationModel.Type creationType)
        {
            if (m_mine_total_count.TryGetValue(creationType, out var total))
            {
                return total;
            }
            return 0;
        }
    }
}
