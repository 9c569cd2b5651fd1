/*
 * Holds app-wide state shared by the other pieces of AppProxy and adds several features of its
 * own. It keeps the app status, which sends a notification when it changes. It decides whether
 * textures are compressed before a course opens, and stores keyboard-tutorial flags in PlayerPrefs
 * under keys built from the user id and the current learning unit. The achievement part first
 * builds its tables once from AchievementData. LoadAchievementConfig then restores the visited and
 * previously unlocked ids from a per-user cache, recounts unlocks from homework and membership
 * data, sends EVENT_ACHIEVEMENT_UPDATE, and may choose a group for the first-unlock guide, which
 * FinishAchievementGuide clears. The channel check asks the server for a campaign link, extends it
 * per channel, counts the prompt and opens it in a web popup.
 */
using System;
using VeryFS.Framework.Runtime;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using VeryFS.Framework.Utility;
using VeryFS.Framework.App;
using Storage;
using VeryFS.Utilities;
using Scripts.Application;
using FairyGUI;
using VeryFS.Creation.Runtime;
using System.Threading.Tasks;
using System.Linq;
using Scripts.Hotfix.LiveCourseMorton;
using ScratchIDE.Proxy;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using Scripts.Application.Models;
using Dravilix.Morton3D.Player.Config;
using System.Collections;
using System.IO.Compression;
using SensorsAnalytics;
using LitJson;
using VeryFS.Utilities.Async;
    
namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        /// <summary>
        /// Key under which this proxy is registered with the facade; ProxyName returns it and the
        /// static Instance looks the proxy up by it.
        /// </summary>
        public const string Name = "AppProxy";

        /// <summary>The version key under which a unit's learning info is saved on the server.</summary>
        public const string UnitInfoVersionKey = "unit_info_v2";

        /// <summary>Sent when a login attempt ends (arguments: succeeded, the hint to show).</summary>
        public const string EVENT_LOGIN_RESULT = "EVENT_LOGIN_RESULT";

        /// <summary>Sent when the verification code has been sent (or failed to be).</summary>
        public const string EVENT_SENT_VERFYCODE = "EVENT_LOGIN_SENT_VERFYCODE";

        /// <summary>Sent when saving the user's profile has ended.</summary>
        public const string EVENT_SAVEUSER_RESULT = "EVENT_SAVEUSER_RESULT";

        /// <summary>Sent when the login QR code has expired.</summary>
        public const string EVENT_QRC_CODE_EXPIRE = "event_login_QrCodeExpire";

        /// <summary>Sent when the account must be bound before going on.</summary>
        public const string EVENT_TIP_BIND = "EVENT_TIP_BIND";

        /// <summary>
        /// The day (a server day key) whose live-class data is asked for; below 0 (the default)
        /// the current live class's own timestamp is used.
        /// </summary>
        public long TimeKeyWord = -1;

        /// <summary>The text shown for each error code a hardware board answers a transfer with.</summary>
        public static readonly Dictionary<LiteProtoErr, string> LiteProtoErrDesc = new Dictionary<LiteProtoErr, string>
        {
            { LiteProtoErr.ANS_ERR_OK, "成功" },
            { LiteProtoErr.ANS_ERR_FORMAT, "数据格式错误" },
            { LiteProtoErr.ANS_ERR_UNSUPPOER, "设备不支持该指令" },
            { LiteProtoErr.ANS_ERR_UNKNOWN, "未知错误" },
            { LiteProtoErr.ANS_ERR_INVALID_ADDR, "无效的地址" },
            { LiteProtoErr.ANS_ERR_LEN_MISMATCH, "数据长度不匹配" },
            { LiteProtoErr.ANS_ERR_ONEWIRE_DEV, "单总线设备错误" },
            { LiteProtoErr.ANS_ERR_INVALID_MTU, "无效的传输单元大小" },
            { LiteProtoErr.ANS_ERR_CHECKSUM, "数据校验失败" },
            { LiteProtoErr.ANS_ERR_OTA_CHECK_ERR, "固件校验失败" },
            { LiteProtoErr.ANS_ERR_OTA_LEN_MISMATCH, "固件长度不匹配" },
            { LiteProtoErr.ANS_ERR_OTA_UNALIGNED, "固件数据未对齐" },
            { LiteProtoErr.ANS_ERR_OTA_OVERWRITE, "固件写入冲突" },
            { LiteProtoErr.ANS_ERR_OTA_TARGET, "固件目标错误" },
            { LiteProtoErr.ANS_ERR_SNED_FAIL, "发送失败" },
            { LiteProtoErr.ANS_ERR_DISCONNECT, "设备已断开连接" },
        };
        /// <summary>
        /// Which code IDE, C++ IDE and guide are active; each starts at None until another piece of
        /// the class sets it.
        /// </summary>
        public CodeIDEType CodeIdeType = CodeIDEType.None;
        public CppIDEType CppIdeType = CppIDEType.None;
        public GeneGuideType curGuideType = GeneGuideType.None;

        public DateTime StartDate { get; set; }
        public override string ProxyName { get => AppProxy.Name; }
        /// <summary>
        /// Returns the child's avatar when one is set, else DefaultHeadIcon, which is empty until
        /// the official list is fetched, so callers can still get an empty string here.
        /// </summary>
        public string Avatar
        {
            get 
            {
                if(!string.IsNullOrEmpty(UserInfo.childAvatar))
                {
                    return UserInfo.childAvatar;
                }

                return DefaultHeadIcon;
            }
        }

        /// <summary>
        /// Resize query appended to avatar URLs so they are served at 148 by 148.
        /// </summary>
        const string AvatarSuffix = "?x-oss-process=image/resize,w_148,h_148";
        public static string AvatarAddSuffix(string avatar)
        {
            if (!string.IsNullOrEmpty(avatar) && avatar.StartsWith("https://") && avatar.Contains("/avatar/") && !avatar.EndsWith(AvatarSuffix))
            {
                return avatar + AvatarSuffix;
            }
            return avatar;
        }

        /// <summary>
        /// Backing field of Status; starts at the enum's default value.
        /// </summary>
        AppStatus mStatus;
        public AppStatus Status
        {
            set
            {
                // Notifies only on a real change, passing a two-element array of the old status
                // then the new one; with no Facade the value is still stored but nobody is told.
                if(mStatus != value)
                {
                    Facade?.SendNotification(HotEvents.EVENT_APP_STATUS_CHANGE, new AppStatus[] { mStatus, value});
                }

                mStatus = value;
                // Logged on every set, including sets that repeat the current value.
                HotLog.LogTrack("AppStatus", value.ToString());
            }
            get
            {
                return mStatus;
            }
        }

        bool wechatSDKInitialised = false;
        public void InitWechatSDK()
        {
        }

        public static bool IsPreview
        {
            get
            {
                // The cast gives null for any other launch argument type, or when there is none,
                // and the property then returns false.
                var argData = AppModule.LaunchArgument as Application.PrepareCourseArgument;
                if (argData != null)
                {
                    if (argData.data != null)
                    {
                        // Only a PrepareCourseArgument with data present lets IsPreviewMorton
                        // decide.
                        return argData.IsPreviewMorton;
                    }
                }

                return false;
            }
        }

        #region 压缩纹理逻辑
        /// <summary>
        /// Per-run flags: whether the bluetooth keyboard has been checked, and the last unit
        /// entered with the default keyboard (0 for none yet).
        /// </summary>
        public bool HasCheckBluetoothKeyboard = false;
        public int LastEnterUnitIdForDefaultKeyboard = 0;
        /// <summary>
        /// Arrangement ids whose courses get texture compression on low-memory devices; each is
        /// compared with the first chapter of the first part.
        /// </summary>
        static int[] compressTextureArrangementIds = new int[]
        {
            13210,
            12989
        };
        /// <summary>
        /// 打开课程前 特殊处理 压缩纹理  很多作品 低配设备打开后 纹理显示会有错误  特殊处理 提前压缩纹理 本次app启动时 每个作品 首次打开会压缩  后续注意优化
        /// </summary>
        public static void CompressTextureSpecialProcess(UnitItemDetailInfo detailInfo)
        {
            // Reset first, so a setting from the previous course never carries over; it stays
            // false for null detail info or when the device is not marked low-memory.
            DeviceInfo.CompressTexture = false;
            if (detailInfo != null && DeviceInfo.LowMemoryDevice)
            {
                // Only the first chapter of the first part is ever compared; the first id that
                // matches turns compression on and ends the loop, and empty parts or chapters
                // leave it off.
                for (int i = 0; i < compressTextureArrangementIds.Length; i++)
                {
                    if (detailInfo.parts.Count > 0 && detailInfo.parts[0].chapters.Count > 0)
                    {
                        var chapterM = detailInfo.parts[0].chapters[0];
                        if (chapterM != null && chapterM.arrangementId == compressTextureArrangementIds[i])
                        {
                            DeviceInfo.CompressTexture = true;
                            Debug.LogFormat("{0} 使用图片压缩", compressTextureArrangementIds[i]);
                        
                            break;
                        }
                    }
                }
            }
            
            // Copied to the IDE proxy in every case, including when it was reset to false above.
            IDEProxy.CompressTextureBeforeCourse = DeviceInfo.CompressTexture;
        }
        #endregion

        #region Check can open video
        public async FSTask CheckEnableVideoAdapter()
        {
            
        }
        #endregion

        #region 打字教程状态
        /// <summary>
        /// Keys are scoped to the user and to the learning unit's id, with 0 when no unit is being
        /// learned. Example: user 42 in unit 7 writes "42_7_IsDiyKeyboard".
        /// </summary>
        public void SetKeyboardPlayerPref(int v)
        {
            var unit = GetLearningUnit();
            int unitId = unit != null ? unit.unitId : 0;
            PlayerPrefs.SetInt($"{UserId}_{unitId}_IsDiyKeyboard", v);
            // Written to disk at once rather than when the app exits.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Gives defaultValue when this user has stored nothing for the current unit.
        /// </summary>
        public int GetKeyboardPlayerPref(int defaultValue)
        {
            var unit = GetLearningUnit();
            int unitId = unit != null ? unit.unitId : 0;
            return PlayerPrefs.GetInt($"{UserId}_{unitId}_IsDiyKeyboard", defaultValue);
        }

        /// <summary>
        /// Same key as the getter; lets callers tell a value that was never chosen from a stored
        /// value equal to the default.
        /// </summary>
        public bool HasKeyboardPlayerPref()
        {
            var unit = GetLearningUnit();
            int unitId = unit != null ? unit.unitId : 0;
            return PlayerPrefs.HasKey($"{UserId}_{unitId}_IsDiyKeyboard");
        }

        /// <summary>
        /// The toast flag uses the same user-and-unit scoping as the keyboard choice, with its own
        /// suffix.
        /// </summary>
        public bool HasDiyKeyboardToastPref()
        {
            var unit = GetLearningUnit();
            int unitId = unit != null ? unit.unitId : 0;
            return PlayerPrefs.HasKey($"{UserId}_{unitId}_{GenePlayerPrefConst.DiyKeyboardToast}");
        }

        public void SetDiyKeyboardToastPref(int v)
        {
            var unit = GetLearningUnit();
            int unitId = unit != null ? unit.unitId : 0;
            PlayerPrefs.SetInt($"{UserId}_{unitId}_{GenePlayerPrefConst.DiyKeyboardToast}", v);
            PlayerPrefs.Save();
        }

        //是否弹窗输入提示工具教程的指引
        public bool HasPromptTipPref()
        {
            // Not scoped by user or unit: one flag covers every account on the device.
            return PlayerPrefs.HasKey("PromptTipTutorialKey");
        }

        public void SetPromptTipTutorialPref(int v)
        {
            PlayerPrefs.SetInt("PromptTipTutorialKey", v);
            PlayerPrefs.Save();
        }

        public int GetLowAgeIMInputType()
        {
            // Scoped to the user only, so it applies across all units; 0 until set.
            return PlayerPrefs.GetInt($"{UserId}_{GenePlayerPrefConst.LowAgeIMInputType}", 0);
        }
        public void SetLowAgeIMInputType(int v)
        {
            PlayerPrefs.SetInt($"{UserId}_{GenePlayerPrefConst.LowAgeIMInputType}", v);
            PlayerPrefs.Save();
        }

        public int IsIMEntryClicked()
        {
            // Returns 0 until SetIMEntryClicked has stored 1 for this user.
            return PlayerPrefs.GetInt($"{UserId}_{GenePlayerPrefConst.IsIMEntryClicked}", 0);
        }
        public void SetIMEntryClicked()
        {
            PlayerPrefs.SetInt($"{UserId}_{GenePlayerPrefConst.IsIMEntryClicked}", 1);
            PlayerPrefs.Save();
        }

        #endregion  
        
        #region 成就系统
        /// <summary>
        /// Created lazily on first use, bound to the UserId at that moment.
        /// </summary>
        private UserCacheUtil AchievementCache
        {
            get
            {
                if (achievementCache == null)
                {
                    achievementCache = new UserCacheUtil(UserId.ToString(), "Achievement");
                }
                return achievementCache;
            }
        }

        /// <summary>
        /// The group and achievement tables are built together by LoadAchievementTable and stay
        /// null until then, and the getters below return null while they are.
        /// </summary>
        private Dictionary<int, AchievementGroup> achievementGroups;
        private Dictionary<int, Achievement> achievements;
        private UserCacheUtil achievementCache;
        /// <summary>
        /// Keys in the per-user achievement cache: visited groups, visited achievements and whether
        /// the first-unlock guide has been shown.
        /// </summary>
        private const string VisitedGroupKey = "visited_achievement_group";
        private const string VisitedAchievementKey = "visited_achievement";
        private const string AchievementGuideShown = "achievement_guide_shown";
        /// <summary>
        /// Sets both flags; the recount in LoadAchievementConfig reads only achievementUnlockDirty,
        /// to decide whether to save the unlocked set.
        /// </summary>
        public void SetAchievementDirty()
        {
            achievementDirty = true;
            achievementUnlockDirty = true;
        }

        public void SetAchievementUnlockDirty()
        {
            achievementUnlockDirty = true;
        }

        private bool achievementDirty;
        private bool achievementUnlockDirty;

        /// <summary>
        /// Target of the first-unlock guide, with 0 meaning none. It is set by the recount or by
        /// CheckUnlockAchievementGuide and cleared by FinishAchievementGuide.
        /// </summary>
        private int newUnlockedAchievementGroup;
        private int newUnlockedAchievementId;

        /// <summary>
        /// Builds the tables once; later calls do nothing while both exist. Groups are created from
        /// the first row that names them and take that row's GroupName. A repeated achievement ID
        /// makes Dictionary.Add throw.
        /// </summary>
        private void LoadAchievementTable()
        {

            if (achievementGroups == null || achievements == null)
            {
                achievementGroups = new Dictionary<int, AchievementGroup>();
                achievements = new Dictionary<int, Achievement>();

                var list = AchievementData.AchievementList;
                foreach (var data in list)
                {
                    int id = data.ID;
                    int groupId = data.PID;
                    string name = data.Name;
                    string groupName = data.GroupName;
                    string desc = data.Desc;
                    string conditionType = data.ConditionType;
                    // Test builds of the web API unlock against the test condition values.
                    string conditionValue = WebAPI.IsTesting ? data.ConditionValueTest : data.ConditionValue;
                    string conditionText = data.ConditionText;
                    int rewardPoint = data.RewardPoint;

                    AchievementGroup group = null;
                    if (achievementGroups.TryGetValue(groupId, out group) == false)
                    {
                        group = new AchievementGroup();
                        group.id = groupId;
                        group.name = groupName;
                        group.achievements = new List<Achievement>();
                        achievementGroups.Add(groupId, group);
                    }

                    Achievement a = new Achievement();
                    a.id = id;
                    a.groupId = groupId;
                    a.name = name;
                    a.desc = desc;
                    a.conditionType = conditionType;
                    a.conditionValue = conditionValue;
                    a.conditionText = conditionText;
                    a.rewardPoint = rewardPoint;
                    // The same Achievement object goes into the flat table and its group's list,
                    // so unlock state set through either one is seen through the other.
                    achievements.Add(id, a);
                    group.achievements.Add(a);
                }
            }
        }

        /// <summary>
        /// Starts as an empty CourseData, not null, so LoadAchievementConfig fetches course data
        /// only after this has become null.
        /// </summary>
        private CourseData _courseData = new CourseData();

        /// <summary>
        /// Loads the table and makes sure course data exists, then starts the recount without
        /// awaiting it. The returned task completes before unlock states are known, so listeners
        /// should wait for EVENT_ACHIEVEMENT_UPDATE.
        /// </summary>
        public async FSTask LoadAchievementConfig()
        {
            LoadAchievementTable();

            if (_courseData == null)
            {
                // Asks CourseProxy for course data only when none is cached.
                _courseData = await base.Facade.RetrieveProxy(CourseProxy.Name)?.As<CourseProxy>()
                    ?.GetCourseDataAsync();
            }


            if (_courseData == null)
            {
                // Still no course data: after the message box, there is no recount and no update
                // notification.
                await UIModule.MsgBox(I18NEx.Str("CourseDataEmpty").Value, MsgBoxButton.YES);
                return;
            }


            // The async void local function runs on its own; exceptions inside it are not seen by
            // this method's caller.
            invokeAsync();
            return;

            async void invokeAsync()
            {
                // Restores isNew and wasUnlock from the cache before counting; this also creates
                // achievementCache through the lazy property, which the field uses below rely on.
                UpdateVisited();

                int totalUnlock = 0;
                int unlockGroup = 0;
                // Per group, totalCount is the group size and curCount the number unlocked;
                // totalUnlock sums the unlocked ones over all groups.
                foreach (var kv in achievementGroups)
                {
                    AchievementGroup group = kv.Value;

                    group.totalCount = group.achievements.Count;
                    int cur = 0;
                    foreach (var a in group.achievements)
                    {
                        string type = a.conditionType;
                        string value = a.conditionValue;
                        // The condition value lists unit ids separated by "|". The first id is
                        // always checked. Only when the list has at least as many ids as the group
                        // has achievements does the loop check ids from index 0 onward until one
                        // counts as uploaded. Example: "101|102" in a group of two checks 101,
                        // then again 101, then 102 while none is uploaded.
                        if (type == "HomeworkUploaded")
                        {

                            if (!string.IsNullOrEmpty(value))
                            {
                                var result = ParseUnitIds(value);
                                if (result != null && result.Length > 0)
                                {
                                    var hasUploaded = await CheckHomeworkUploaded(result[0]);
                                    a.unlock = hasUploaded;
                                    if (result.Length >= group.totalCount)
                                    {
                                        for (int i = 0; i < result.Length; i++)
                                        {
                                            int unitId = result[i];

                                            if (!hasUploaded)
                                            {
                                                hasUploaded = await CheckHomeworkUploaded(unitId);
                                                a.unlock = hasUploaded;
                                            }
                                        }

                                    }

                                }

                            }


                        }
                        else if (type == "UserVIP")
                        {
                            // Unlock follows the paid-member flag; without a LoginProxy the
                            // achievement keeps its previous unlock value.
                            var loginProxy = base.Facade.RetrieveProxy(LoginProxy.Name) as LoginProxy;
                            if (loginProxy != null)
                            {
                                a.unlock = loginProxy.IsPayMember;
                            }
                        }

                        // unlockGroup ends as the group of the last unlocked achievement that is
                        // still new, in dictionary order.
                        if (a.unlock)
                        {
                            cur++;
                            totalUnlock++;

                            if (a.isNew)
                            {
                                unlockGroup = a.groupId;
                            }
                        }

                        // Each save writes the whole current unlocked set, so the last save
                        // reflects every achievement counted so far in this pass.
                        if (achievementUnlockDirty)
                        {
                            if (a.wasUnlock && a.unlock == false)
                            {

                            }
                            else
                            {
                                SaveAchievementUnlock();
                            }
                        }

                    }// end of group achievements

                    // Written after the inner loop, so the group's count includes every
                    // achievement in it.
                    group.curCount = cur;
                }

                // Sent once, after all groups are counted, so listeners read final counts.
                SendNotification(HotEvents.EVENT_ACHIEVEMENT_UPDATE);

                // With nothing unlocked, the guide-shown flag and the guide manager's show count
                // are reset, so a later first unlock shows the guide again.
                if (totalUnlock == 0)
                {
                    // 重置 选择提示状态
                    achievementCache.SetBool(AchievementGuideShown, false);
                    // The line above this uses the achievementCache field directly; it is not null
                    // here because UpdateVisited already created it.
                    PlayerPrefs.DeleteKey(AchievementGuideManager.ShowCountKey);
                }

                // A target is set only for a new, unvisited unlock, and only while the guide has
                // not been shown.
                if (unlockGroup > 0)
                {
                    //检测是否首次解锁成就
                    if (achievementCache.GetBool(AchievementGuideShown) == false)
                    {
                        // The achievement id is not set here, so GetAchievementGuideId keeps
                        // whatever value it had before.
                        newUnlockedAchievementGroup = unlockGroup;
                    }
                }

            }
            //end Async
        }
        /// <summary>
        /// Splits on "|" and parses each piece. TryParse writes 0 on failure, overwriting the -1,
        /// so bad pieces become 0. Split returns at least one element, so a non-null string never
        /// gives null. Example: "12|x|34" gives [12, 0, 34].
        /// </summary>
        int[] ParseUnitIds(string unitIdsString)
        {
            var parts = unitIdsString.Split('|');
            if (parts != null && parts.Length > 0)
            {
                var result = new int[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    int value = -1;
                    int.TryParse(parts[i], out value);
                    result[i] = value;
                }

                return result;
            }


            return null;
        }

        /// <summary>
        /// Looks for the unit in the review groups of the course data, asks ReviewProxy for its
        /// details and parses the project id. It returns true only when a positive project id loads
        /// a work that IsEvaluated accepts. Missing course or review data gives false.
        /// </summary>
        async FSTask<bool> CheckHomeworkUploaded(int unitId)
        {
            if (_courseData == null) return false;
            var reViewData = _courseData.ReviewData;
            if (reViewData != null)
            {

                int groupId = -1;
                for (int i = 0; i < reViewData.Length; i++)
                {
                    var review = reViewData[i];
                    if (review != null && review.units != null)
                    {
                        for (int j = 0; j < review.units.Length; j++)
                        {
                            var unit = review.units[j];
                            // The first match in a group ends that group's inner loop with break;
                            // later review groups that contain the same unit are still tried if
                            // this one does not return true.
                            if (unit.unitId == unitId)
                            {
                                var reviewProxy = base.Facade.RetrieveProxy(ReviewProxy.Name) as ReviewProxy;
                                groupId = review.id;
                                var detailInfo = await reviewProxy.GetUnitDetailInfo(groupId, unitId);
                                if (detailInfo != null && !string.IsNullOrEmpty(detailInfo.projectID))
                                {
                                    int projectId = 0;
                                    // A non-numeric project id parses as 0 and fails the test
                                    // below.
                                    int.TryParse(detailInfo.projectID, out projectId);
                                    if (projectId > 0)
                                    {
                                        var work = await ReviewManager.LoadMyWork(projectId, true);
                                        if (work != null && work.IsEvaluated(this))
                                        {
                                            return true;
                                        }
                                    }
                                }

                                break;
                            }
                        }
                    }
                }

            }

            return false;

        }


        /// <summary>
        /// Returns null, not an empty sequence, before the table is loaded; the values come in
        /// dictionary order.
        /// </summary>
        public IEnumerable<AchievementGroup> GetAchievementGroups()
        {
            if (achievementGroups == null) return null;
            return achievementGroups.Values;
        }

        /// <summary>
        /// Null both before loading and for an unknown group id; GetAchievement below follows the
        /// same rule.
        /// </summary>
        public AchievementGroup GetAchievementGroup(int groupId)
        {
            if (achievementGroups == null) return null;
            AchievementGroup group;
            if (achievementGroups.TryGetValue(groupId, out group))
            {
                return group;
            }
            return null;
        }

        public Achievement GetAchievement(int id)
        {
            if (achievements == null) return null;
            Achievement a;
            if (achievements.TryGetValue(id, out a))
            {
                return a;
            }

            return null;
        }

        /// <summary>
        /// Only the first visit of a new group is saved; revisits and unknown ids do nothing.
        /// </summary>
        public void VisitGroup(int groupId)
        {
            var group = GetAchievementGroup(groupId);
            if (group != null && group.isNew)
            {
                group.isNew = false;
                SaveVisitedGroup();
            }
        }

        /// <summary>
        /// Same rule for a single achievement: only a change from new to visited writes the cache.
        /// </summary>
        public void VisitAchievement(int id)
        {
            var a = GetAchievement(id);
            if (a != null && a.isNew)
            {
                a.isNew = false;
                SaveVisitedAchievement();
            }
        }

        /// <summary>
        /// Rebuilds the whole list of visited group ids from current state instead of appending to
        /// it. Example: groups 1 and 3 visited gives "1|3". UpdateVisited reads it back through
        /// ParseIdSet.
        /// </summary>
        private void SaveVisitedGroup()
        {
            string groupString = "";
            foreach (var kv in achievementGroups)
            {
                if (kv.Value.isNew == false)
                {
                    if (groupString.Length > 0)
                    {
                        groupString += "|" + kv.Key.ToString();
                    }
                    else
                    {
                        groupString += kv.Key.ToString();
                    }
                }
            }

            AchievementCache.SetString(VisitedGroupKey, groupString);
        }

        /// <summary>
        /// Same format as the group list, over every achievement no longer marked new.
        /// </summary>
        private void SaveVisitedAchievement()
        {
            string value = "";
            foreach (var kv in achievements)
            {
                if (kv.Value.isNew == false)
                {
                    if (value.Length > 0)
                    {
                        value += "|" + kv.Key.ToString();
                    }
                    else
                    {
                        value += kv.Key.ToString();
                    }
                }
            }
            AchievementCache.SetString(VisitedAchievementKey, value);
        }

        /// <summary>
        /// Reads the saved visited groups and achievements back: whatever is not among them is
        /// new (the reverse of <see cref="SaveVisitedGroup"/> and <see cref="SaveVisitedAchievement"/>);
        /// and which achievements were unlocked when <see cref="SaveAchievementUnlock"/> last ran.
        /// </summary>
        private void UpdateVisited()
        {
            // A missing key reads as "", which gives an empty set, so for a user with nothing
            // saved every group and achievement counts as new.
            var visitedGroups = ParseIdSet(AchievementCache.GetString(VisitedGroupKey, ""));
            foreach (var kv in achievementGroups)
            {
                kv.Value.isNew = !visitedGroups.Contains(kv.Key);
            }
            var visitedAchievements = ParseIdSet(AchievementCache.GetString(VisitedAchievementKey, ""));
            // Restored so that the recount can compare each previous unlock with the current one.
            var unlockedAchievements = ParseIdSet(AchievementCache.GetString(UnlockedAchievementKey, ""));
            foreach (var kv in achievements)
            {
                kv.Value.isNew = !visitedAchievements.Contains(kv.Key);
                kv.Value.wasUnlock = unlockedAchievements.Contains(kv.Key);
            }
        }

        /// <summary>
        /// Saves which achievements are unlocked now (ids joined with "|", as the visited ones),
        /// so that the next recount knows each one's <see cref="Achievement.wasUnlock"/>.
        /// </summary>
        private void SaveAchievementUnlock()
        {
            string value = "";
            foreach (var kv in achievements)
            {
                if (kv.Value.unlock)
                {
                    // Same "|" format as the visited lists. Example: unlocked 5 and 9 gives "5|9".
                    value += value.Length > 0 ? "|" + kv.Key.ToString() : kv.Key.ToString();
                }
            }
            AchievementCache.SetString(UnlockedAchievementKey, value);
        }

        private const string UnlockedAchievementKey = "unlocked_achievement";

        /// <summary>
        /// Unlike ParseUnitIds, pieces that do not parse are dropped rather than stored as 0, and
        /// duplicates collapse; null or empty input gives an empty set.
        /// </summary>
        private static HashSet<int> ParseIdSet(string ids)
        {
            var set = new HashSet<int>();
            if (!string.IsNullOrEmpty(ids))
            {
                foreach (var part in ids.Split('|'))
                {
                    if (int.TryParse(part, out int id))
                    {
                        set.Add(id);
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Points the guide at the first HomeworkUploaded achievement, in table order, whose unit
        /// list contains the given unit. It does not check whether that achievement is unlocked or
        /// new. With no match, both fields keep their values.
        /// </summary>
        public void CheckUnlockAchievementGuide(int unitId)
        {
            LoadAchievementTable();

            foreach (var kv in achievements)
            {
                if (kv.Value.conditionType == "HomeworkUploaded" && !string.IsNullOrEmpty(kv.Value.conditionValue))
                {
                    var result = ParseUnitIds(kv.Value.conditionValue);
                    if (result != null && result.Length > 0)
                    {
                        for (int i = 0; i < result.Length; i++)
                        {
                            if (unitId == result[i])
                            {
                                newUnlockedAchievementGroup = kv.Value.groupId;
                                newUnlockedAchievementId = kv.Value.id;
                                return;
                            }
                        }
                    }
                }
            }
        }

        public bool NeedShowForceGuide()
        {
            //自动弹出提示 第一次提示
            return !AchievementCache.GetBool(AchievementGuideShown, false);
        }

        /// <summary>
        /// Group ids of 0 or below count as no new unlock.
        /// </summary>
        public bool HasNewAchievementUnlocked()
        {
            return newUnlockedAchievementGroup > 0;
        }

        public int GetAchievementGuideGroupId()
        {
            return newUnlockedAchievementGroup;
        }

        public int GetAchievementGuideId()
        {
            return newUnlockedAchievementId;
        }
        /// <summary>
        /// Clears the target and records that the guide was shown, so NeedShowForceGuide turns
        /// false and the recount stops choosing a new target until nothing is unlocked again.
        /// </summary>
        public void FinishAchievementGuide()
        {
            newUnlockedAchievementGroup = 0;
            newUnlockedAchievementId = 0;
            AchievementCache.SetBool(AchievementGuideShown, true);
        }
        #endregion




        #region channel newyork

        /// <summary>
        /// Returns at once for a blank or taobao channel code. It also stops once the prompt count
        /// stored under PromptNumKey has reached 3. Otherwise it asks the server for the channel's
        /// link, extends it per channel and, on success with a link, tracks the event, counts the
        /// prompt and opens a web popup.
        /// </summary>
        async Task CheckChannel(string channelCode)
        {
            if (string.IsNullOrWhiteSpace(channelCode) || channelCode == Channels.taobao.ToString())
            {
                return;
            }

            bool isTal = (channelCode == Channels.tal.ToString());
            bool isIflytek = (channelCode == Channels.iflytek.ToString());
            (bool result, string link) res = default;
            var api = WebAPI.Instance;
            var headers = GetExtraHeaders();
            var starttimes = UtilityHelper.GetInt(PromptNumKey);
            Debug.Log($"prompt num{starttimes} check channel {PromptNumKey}");


            starttimes = UtilityHelper.GetInt(PromptNumKey);
            // At most three prompts: stored counts 0, 1 and 2 go on, and 3 or more return before
            // any request is made.
            if (!(starttimes < 3))
            {
                Debug.Log($"prompt num{starttimes} return");
                return;
            }

            await api.CheckChannelsync(userid.ToString() ?? "", channelCode, headers);

            try
            {
                // A missing field or a read error jumps to the catch, keeping whatever res held so
                // far; the method then still reaches the errorCode check.
                var data = api.requestedData["data"];
                int errocode = api.requestedData.ReadInt("errcode", -1);
                string errmsg = api.requestedData.ReadString("errmsg", "");
                res.result = data.ReadBool("bizState");
                var hasOrders = data.ReadBool("hasOrders");
                var shouldOpen = data.ReadBool("shouldOpen");
                var hasXOrder = data.ReadBool("hasXOrder");
                var bizState = data.ReadBool("bizState");
                res.link = data.ReadString("link");
                // The server's own shouldOpen is replaced: only bizState together with a non-blank
                // link decide.
                shouldOpen = bizState && !string.IsNullOrWhiteSpace(res.link);

                if (shouldOpen == false)
                {
                    Debug.Log($"shouldOpen = {shouldOpen}  bizState = {bizState} res.link = {res.link} return");
                    // This return leaves the whole method, so nothing is tracked or shown.
                    return;
                }

                if (isTal)
                {
                    if (shouldOpen)
                    {
                        // The fallback id and serial below are used only when there are no
                        // deep-link parameters at all.
                        var di = ProcessDeepLinkMngr.Instance.Parameters; // 来自各个部门的服务器下发的信息

                        string talId = "-1";
                        string talDeviceSn = "taltest0000000";
                        if (di != null)
                        {
                            di.TryGetValue("talId", out talId);
                            di.TryGetValue("talDeviceSn", out talDeviceSn);
                        }

                        // Example: a link ending "?a=1" gains
                        // "&xesUserId=<id>&xesSn=<sn>&xesFrom=hetaou3d".
                        res.link += $"&xesUserId={talId}&xesSn={talDeviceSn}" + QueryStringExtion;
                    }
                }

                if (isIflytek && shouldOpen)
                {
                    // 等待 deviceId 获取完成后拼接 URL
                    string iflytekDeviceId = await IFlytekDeviceHelper.GetDeviceIdWithRetryAsync(3, 500);
                    // An empty device id only leaves out the deviceId parameter; the xesFrom
                    // suffix is added either way.
                    Debug.Log($"[AppProxyChannel] isIflytek final: deviceId=\"{iflytekDeviceId}\"");
                    if (!string.IsNullOrEmpty(iflytekDeviceId))
                        res.link += $"&deviceId={iflytekDeviceId}";
                    res.link += QueryStringExtion;
                }

                // Getting here means bizState was true and the link non-blank at the check above,
                // so ExtenParam is appended for every channel whenever the try gets this far; "&"
                // on two bools gives the same result as "&&".
                if ((!string.IsNullOrWhiteSpace(res.link)) & bizState)
                {
                    res.link += ExtenParam;
                }

                Debug.Log("res.link = " + res.link);
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message);
            }

            // Outside the try, so it also runs after a read error; the popup still needs a
            // non-blank link.
            if (api.errorCode == 0)
            {
                Debug.Log("check channel" + res.ToString());
                if (!string.IsNullOrWhiteSpace(res.link))
                {
                    TrackChanel(res.link);
                    // The count goes up before the network check, so a prompt counts even when the
                    // device is offline.
                    starttimes++;
                    UtilityHelper.SetInt(PromptNumKey, starttimes);
                    JsonData param = new JsonData();
                    param["title"] = "";
                    param["url"] = res.link;
                    param["uiStyle"] = 2;
                    if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        // When offline, a network-error box is awaited first, and the popup is
                        // still attempted afterwards.
                        await UIModule.MsgBox(I18NEx.Str("NetworkError").Value,
                                 I18NEx.Str("NetworkErrorMsg").Value,
                                 MsgBoxType.Simple,
                                 "networkError");
                    }

                    // 荔枝金币直播期间 设计不允许弹出页面，如弹出会关闭金币直播间
                    if (!LiveProxy.ShowingLiveView)
                    {
                        // Passes the title, URL and uiStyle 2 as the window's single argument.
                        await base.Facade.ShowWindowAsync("PopupWebView.Common", new object[] { param });
                    }

                }
            }
        }
        /// <summary>
        /// Gets the registered AppProxy from the facade rather than using this instance, adds the
        /// channel, URL and "mainPage" position to the common properties, and sends the event.
        /// </summary>
        private void TrackChanel(string url)
        {

            var proxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            var properties = proxy.BuildCommonTrackProperties(true); // 公共的 track 参数
            properties["installPackageTag"] = AppDefines.Channel; // 激活渠道编号
            properties["url"] = url;
            properties["position"] = "mainPage";
            var eventName = "coding_major_getCoursePage_show";
            SensorsDataAPI.Track(eventName, properties);
        }

        /// <summary>
        /// Suffix added to the tal and iflytek links.
        /// </summary>
        private string QueryStringExtion => "&xesFrom=hetaou3d";
        /// <summary>
        /// Checks the channel the app was installed from.
        /// </summary>
        public async Task ProcessChannel()
        {
            Debug.Log($"ProcessChannel ={AppDefines.Channel}");

            await CheckChannel(AppDefines.Channel);
        }


        #endregion channel newyork


        #region teacher's materials

        /// <summary>
        /// Name of the teacher material config package and of the json files kept with it.
        /// </summary>
        const string materialConfigFile = "materialConfig.zip";
        const string versionFile = "version.json";
        const string backdropsFile = "backdrops.json";
        const string costumesFile = "costumes.json";
        const string soundFile = "sound.json";
        const string spriteFile = "sprite.json";
        public List<string> HeadIconList;
        const string APPID_PAID_CHARACTER = "Paidcharacter";
        const string APPID_SCRATCH = "scratch";

        /// <summary>
        /// Computed once per run, under the app's persistent data path and the framework's asset
        /// root.
        /// </summary>
        static readonly string dynamicMaterialDirectory = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, VeryFS.Framework.Runtime.Constants.AssetRootDirectory, "TeacherMaterial");

        /// <summary>
        /// Includes the app version, so each version has its own paid-character folder, for example
        /// "PaidCharacters_V" followed by the version.
        /// </summary>
        readonly string PaidCharacterFolder = string.Format("PaidCharacters_V{0}", DeviceInfo.AppVersion);
        public const int STRACHMORTONMULTIBODYID = 22;




        private bool isInited = false;

        /// <summary>
        /// Multi-body info kept both as a list and as a dictionary by id.
        /// </summary>
        private List<MultiBodyInfo> multiBodyInfoList = new List<MultiBodyInfo>();
        private Dictionary<int, MultiBodyInfo> multiBodyInfoDic = new Dictionary<int, MultiBodyInfo>();
        #endregion teacher's materials

        public IngameAdsConfigs ingameAdsConfigs;
        /// <summary>
        /// Time of the last ad campaign request; 0 means none has been made yet.
        /// </summary>
        long _lastRequestAdCampaignTime = 0;

        #region 日志问题
        private float askInterval = 5f; // the shortest interval that the server's answer may set, until one comes
        /// <summary>
        /// Log upload state: time since the last check, whether a report is wanted and whether an
        /// automatic upload is running.
        /// </summary>
        private float logDeltaTime = 0;
        /// <summary>
        /// Names of Unity's current and previous player log files.
        /// </summary>
        private const string playerLog = "Player.log";
        private const string  prePlayerLog = "Player-prev.log";
        private bool needReport = false;
        private bool isAutoUploading = false;

        #region 设备上报预热（P0-1）
        private const float DeviceReportInterval = 60f;      // 固定 60s 一次上报；不分级
        /// <summary>
        /// Time of the last device report and of the last heavy probe.
        /// </summary>
        private float _lastDeviceReportTime = 0f;
        private float _lastHeavyProbeTime = 0f;
        /// <summary>
        /// Values of the last heavy probe, kept for the next report.
        /// </summary>
        private readonly Dictionary<string, object> _cachedHeavyProps = new Dictionary<string, object>();
        /// <summary>
        /// Static, so every AppProxy instance and the probe thread share these; each value has a
        /// Valid flag that stays false until it is first filled.
        /// </summary>
        private static bool _cachedCpuTempValid = false;
        private static float _cachedCpuTemp = 0f;
        private static bool _cachedProxyValid = false;
        private static bool _cachedProxyEnabled = false;
        private static string _cachedProxyHost = "";
        private static bool _cachedWifiValid = false;
        private static int _cachedWifiRssi = 0;
        /// <summary>
        /// The probe thread is controlled by a request flag and a running flag.
        /// </summary>
        private static bool _heavyProbeRequested = false;
        private static bool _heavyProbeLoopRunning = false;
        private static System.Threading.Thread _heavyProbeThread = null;

        /// <summary>
        /// Evaluated once when the class is first used.
        /// </summary>
        static readonly bool IsAndroid = UnityEngine.Application.platform == RuntimePlatform.Android;
        #endregion 设备上报预热（P0-1）
        #endregion

        #region output tab
        /// <summary>
        /// Hardware cache, the online info of connected hardware, and the name of the main program
        /// file sent to a board.
        /// </summary>
        VeryFS.Framework.Utility.UserCacheUtil _hardwareCache;
        public List<IHardwareOnlineInfo> HardwareOnlineInfos = new List<IHardwareOnlineInfo>();
        const string HARDWARE_WIFI_FILENAME = "ht_main.py";
        #endregion

        #region live class
        /// <summary>
        /// Live classes currently active, and the count of future lessons today.
        /// </summary>
        List<LiveClassInfo> _activeLiveClasses = new List<LiveClassInfo>();
        /// <summary>
        /// 日期 -> 课数
        /// </summary>
        Dictionary<int, int> _futureLiveCounts = new Dictionary<int, int>();

        int _todayFutureCount;

        /// <summary>
        /// The live class being attended; null when there is none.
        /// </summary>
        public LiveClassInfo CurLiveClassInfo = null;
        //进入直播模式，0 表示不在直播模式中，1标识bc，2是gc， 3是gc+富文本， 4 富文本。
        public int EnterLiveMode = (int)LiveMode.None;
        //进入直播的时间
        public float EnterLiveTime = 0;
        /// <summary>
        /// The learner's own data in the live room, replaced as a whole by UpdateStudentData.
        /// </summary>
        public LiveStudentData SelfStudentData;
        public bool IsInLiveReplay = false;

        public void UpdateStudentData(LiveStudentData data)
        {
            SelfStudentData = data;
        }

        //需要等待几分钟才能请求
        float _lastRequestTime = 0;
        //请求时间间隔，60
        private const float _requestInterval = 60.0f;
        /// <summary>
        /// Server date used for the live-class requests.
        /// </summary>
        public DateTime ServerDate;

        ///gc
        public string LiveRoomId = null;//直播群id
        /// <summary>
        /// LiveRoomId and LiveGroupId stay null until a live room is entered.
        /// </summary>
        public string LiveGroupId = null;//班级id
        public LiveRoomUserConfig LiveUserConfig = new LiveRoomUserConfig();
        ///gc
        public string RtcAppKey = null;//rtc appkey
        /// <summary>
        /// RTC key and token for the live room, null until received.
        /// </summary>
        public string RtcToken = null;//加密后的rtc

        #region sticker

        /// <summary>
        /// Sticker package URLs for the two RTC providers, plus a flag that is set while a package
        /// is loading.
        /// </summary>
        private string m_agora_sticker_zip_url = null;
        private string m_tencent_sticker_zip_url = null;
        private bool isLoadingStickerZip = false;
        #endregion

        /// <summary>
        /// Video-group state: entering and showing, with the learner's big-class small-group data.
        /// </summary>
        public bool InEnterVideoGroup = false;
        public bool IsShowingVideoGroup = false;
        List<StudentBigClassSmallGroupData> m_big_class_small_group_datas = new List<StudentBigClassSmallGroupData>();

        public bool CheckIsLiveHardwareEncode = false;

        #region gc

        /// <summary>
        /// Question data sent during the live course, and the number of question requests made.
        /// </summary>
        LiveCourseInfo m_send_question_data;
        public int RequestQuestionCount = 0;
        public LitJson.JsonData LiveQuestionData;

        #region BTC金币直播记录参数

        //btc首课直播结束后，进入的btc课
        private LessonData m_LiveOverGoBtcLessonData = null;

        //师生关系解绑后，限制进入的btc课
        private bool m_BtcCourseLocked = false;

        #endregion
        #endregion

        #endregion

        #region record video
        /// <summary>
        /// Record-video upload state: the path, a sequence number and the time of the last upload.
        /// </summary>
        string uploadPath;
        int uploadSeq;
        float lastUploadTime;
        const float uploadDuration = 120;
        #endregion

        #region auto test

        /// <summary>
        /// Timing for the auto-test check.
        /// </summary>
        float checkTime;
        const float CheckInterval = 5;

        #endregion

        #region download texture
        /// <summary>
        /// Downloaded textures by key, each with a parallel byte cache; big textures are kept apart
        /// from normal ones.
        /// </summary>
        Dictionary<string, TextureAsset> textures = new Dictionary<string, TextureAsset>();
        Dictionary<string, byte[]> texturesBytes = new Dictionary<string, byte[]>();
        Dictionary<string, TextureAsset> bigTextures = new Dictionary<string, TextureAsset>();
        Dictionary<string, byte[]> bigTexturesBytes = new Dictionary<string, byte[]>();
        #endregion download texture

        #region state that the pieces of this class read and write

        // Fields and properties that the other pieces of AppProxy (and their callers) set and
        // read; each starts at the value that its first reader expects.

        // --- user and session ---
        // PlayerPrefs keys of the saved login (beside "USERID").
        public const string TokenKey = "LOGINTOKEN";
        /// <summary>
        /// PlayerPrefs keys of the teacher-mode token and user id, and of the login phone.
        /// </summary>
        public const string TeacherModeTokenKey = "TEACHER_MODE_TOKEN";
        public const string TeacherModeUserID = "TEACHER_MODE_USERID";
        public const string LOGINPHONE = "LOGINPHONE";

        /// <summary>The registered AppProxy (null before it is registered).</summary>
        public static AppProxy Instance => VeryFacade.Instance.RetrieveProxy(Name) as AppProxy;

        /// <summary>
        /// The signed-in user's id; the channel check sends it to the server as a string.
        /// </summary>
        private long userid;
        private static bool isChecking;
        /// <summary>
        /// Four strings, each starting empty.
        /// </summary>
        private (string, string, string, string) _variables = ("", "", "", "");
        /// <summary>
        /// One flag per EABTestBatchType value, sized from the enum when the proxy is created.
        /// </summary>
        private bool[] _abTestBatchResult = new bool[Enum.GetValues(typeof(EABTestBatchType)).Length];
        private Dictionary<string, string> _extraHeaders;
        private bool mIsInWhiteList;
        /// <summary>Wait between two QR-code login checks, in milliseconds.</summary>
        private int intervalTime = 1000;
        /// <summary>
        /// Timer that drives the QR-code login checks at intervalTime.
        /// </summary>
        private FSTimer timer;
        /// <summary>Optional extension that the online-status report carries (set by the Scratch 2D proxy).</summary>
        public Func<OnLineStatusExtention> getOnlineStatusExtentionFunc;
        private string sdkVersion;

        // --- analytics: filled once by the tracking setup ---
        private string uuid;
        /// <summary>
        /// Analytics sequence counters for sessions, events and U3D events.
        /// </summary>
        private long sessionSeq;
        private long eventSeq;
        private long u3dEventSeq;
        private string clientVersion;
        private string deviceBrand;
        private string deviceModel;
        private string screenResolution;
        private string timezone;
        private string latitude;
        private string longitude;
        private string osLanguage;
        private long _curNodeClickTimestamp;

        // --- classes, teachers, live rooms ---
        /// <summary>Cached class info; GetClassInfo fills it, null until then.</summary>
        public ClassInfo _classInfo;
        /// <summary>Default avatar (the seventh of the official list); empty until the list is fetched.</summary>
        public string DefaultHeadIcon = string.Empty;
        /// <summary>Channel of the current voice call with the teacher; empty when there is none.</summary>
        public string ConnectMicphoneChannelName = string.Empty;
        /// <summary>
        /// Live call and recording flags; each starts false.
        /// </summary>
        public bool IsConnectFromQueue;
        public bool IsRQRecording;
        public bool IsInRQRecordQuestion;
        public bool IsFreeCreation;
        /// <summary>Error code of the last IDE run, reported with the score and then reset.</summary>
        public int IdeErrorCode = (int)IdeErrorType.IdeErrorDefault;
        // Voice calls and live rooms go through the RTC SDK stand-in: no native microphone
        // channel and no public RTC key.
        public bool UseNativeMic;
        /// <summary>
        /// Whether a native microphone connection is being set up.
        /// </summary>
        public bool NativeMicConnecting;
        public bool UsePublicRtcKey;
        public PromptData PromptDatas;
        /// <summary>Audio presets per unit id.</summary>
        public Dictionary<int, List<PresetVoiceItem>> PresetVoicesData => _presetVoicesData;
        /// <summary>
        /// Exposed directly by PresetVoicesData, so callers share this dictionary rather than
        /// receive a copy.
        /// </summary>
        private readonly Dictionary<int, List<PresetVoiceItem>> _presetVoicesData = new Dictionary<int, List<PresetVoiceItem>>();
        /// <summary>
        /// Exposed directly by PresetVideos.
        /// </summary>
        private List<PresetVideoItem> _presetVideoList = new List<PresetVideoItem>();
        /// <summary>Video presets of the units fetched so far.</summary>
        public List<PresetVideoItem> PresetVideos => _presetVideoList;
        /// <summary>Videos shown as tips in the current class.</summary>
        public List<PresetVideoItem> mVideoTips = new List<PresetVideoItem>();

        // --- units, courses, live courses ---
        public UnitUrlData unitUrlData = new UnitUrlData();
        /// <summary>
        /// Tracking session ids of the current unit, chapter and node.
        /// </summary>
        public string unitSessionId;
        public string chapterSessionId;
        public string nodeSessionId;
        private UnitItemMoton _learningUnit;
        private UnitItemDetailInfo _learningUnitDetailItem;
        /// <summary>
        /// Caches for lesson levels, templates, quests and live-course answers and checkpoints,
        /// filled by the other pieces of the class.
        /// </summary>
        private Dictionary<int, LessonLevel> _lessonLevels = new Dictionary<int, LessonLevel>();
        private List<int> _noTemplateSubject = new List<int>();
        private QuestManager _questManager = new QuestManager();
        private NodePictureUrlData _nodePictureUrlData;
        private JsonData defaultEdgeJsonData;
        private Dictionary<string, LiveCourseBranchNode> liveCourseBranchNodes = new Dictionary<string, LiveCourseBranchNode>();
        private Dictionary<int, List<(int, JsonData)>> cachedLiveCourseQuizMsg = new Dictionary<int, List<(int, JsonData)>>();
        private Dictionary<int, Dictionary<int, (string, string, int)>> allChaptersNodeCheckpointsDic = new Dictionary<int, Dictionary<int, (string, string, int)>>();
        private Dictionary<int, Dictionary<int, LiveCourseNodeAnswer>> chapterQuizAnswersDic = new Dictionary<int, Dictionary<int, LiveCourseNodeAnswer>>();
        private Dictionary<int, LiveCourseNodeAnswer> liveCourseAllNodeAnswersDic = new Dictionary<int, LiveCourseNodeAnswer>();
        private Dictionary<int, string> questionIdDic = new Dictionary<int, string>();
        private Dictionary<int, JsonData> draftFileDic = new Dictionary<int, JsonData>();
        /// <summary>
        /// Area codes as a list and by id.
        /// </summary>
        private List<AreaCode> codeList = new List<AreaCode>();
        private Dictionary<int, AreaCode> areaDic = new Dictionary<int, AreaCode>();
        private float lastRequestQuestionTime;
        private string _currentLinkTag = "";
        private int _filterSoftPythonCode = -1;
        private List<UnitItemMoton> unitsData = new List<UnitItemMoton>();
        private bool countDown;
        private bool _hasEntered;
        /// <summary>Avatar URLs that replace entries of the official list, by list index.</summary>
        private Dictionary<int, string> tempHeadUrlDic = new Dictionary<int, string>();

        // --- exams ---
        public ExamMortonData ExamMortonData;
        /// <summary>
        /// Whether the exam is opened to analyse answers rather than to sit it.
        /// </summary>
        public bool isExamAnalyzeMode;
        /// <summary>Question to open first: 0 the first one, -1 none.</summary>
        public int navigateExamQuestionId;
        /// <summary>
        /// Exam playback and timing: audio autoplay, elapsed time and cost seconds.
        /// </summary>
        public bool pauseAudioAutoPlay;
        public float elapsedTime;
        public long CostSecIncludePast;
        public long CostSecLastFinish;
        public List<ExamPaperData> examPaperDataList = new List<ExamPaperData>();
        /// <summary>Latest submit records per unit id, for units with at least one submission.</summary>
        public Dictionary<int, ExamPaperSubmitRecordListInfo> historyAnswerDic = new Dictionary<int, ExamPaperSubmitRecordListInfo>();
        /// <summary>Homework shown beside the exam questions, by question id; null until loaded.</summary>
        public Dictionary<int, List<MyWorkShowData>> myWorksShowExamDataDict;
        /// <summary>
        /// Exam node, board and learning proxy used while an exam is open.
        /// </summary>
        private int examNodeId;
        private SoCalculusBoard _calculusBoard;
        private MortonLearningProxy _learningProxyForExam;
        private Dictionary<int, JsonData> draftDic = new Dictionary<int, JsonData>();
        private ExamLatestPaperInfo mLatestPapper;
        private HomeworkReddot mExamNewCommentData;
        /// <summary>
        /// Set when the proxy is created.
        /// </summary>
        private DateTime beginTime = DateTime.Now;
        private int millisecCostInHomework;
        /// <summary>Progress shown while a homework is packed and uploaded, in percent.</summary>
        private int process;

        // --- mistakes ---
        /// <summary>Raised whenever one of the mistake counts is set.</summary>
        public Action num_change;
        /// <summary>
        /// Backing counts of all uncorrected and of corrected mistakes.
        /// </summary>
        private int _curAllUnCorrectMistakeCount;
        private int _curCorrectMistakeCount;
        public int curLevelAndUnitMistakeCount;
        /// <summary>Newest change time (utime) among the revised mistakes fetched, or 0.</summary>
        public long lastModifyTime;
        /// <summary>Uncorrected mistakes per subject id.</summary>
        public Dictionary<int, int> unCorrectMistakeCountDic = new Dictionary<int, int>();
        /// <summary>
        /// All questions and uncorrected questions, each kept by id and as a list.
        /// </summary>
        private Dictionary<int, Dravilix.Morton3D.Player.Question> _allQuestionDic = new Dictionary<int, Dravilix.Morton3D.Player.Question>();
        public List<Dravilix.Morton3D.Player.Question> _allQuestions = new List<Dravilix.Morton3D.Player.Question>();
        private Dictionary<int, Dravilix.Morton3D.Player.Question> _unCorrectQuestionDic = new Dictionary<int, Dravilix.Morton3D.Player.Question>();
        public List<Dravilix.Morton3D.Player.Question> _unCorrectQuestions = new List<Dravilix.Morton3D.Player.Question>();

        // --- homework and my works ---
        public MyWorkEditContext editHomeworkContext;
        /// <summary>
        /// Whether the homework editor is resumed from Unity.
        /// </summary>
        public bool homeworkIsResumeFromUnity;
        /// <summary>The text of the remark put on a work that has none, shown as it is on My Works.</summary>
        public readonly string DefaultOpusRemarkData = "老师还没有点评这个作品哦";
        /// <summary>What a question's remark shows in place of that text ("no remarks yet").</summary>
        public readonly string DefaultRemarkData = "暂无评语";
        /// <summary>
        /// My Works state: current URL, teacher avatar, red dot, access time and latest info.
        /// </summary>
        private string currentMyWorkUrl;
        private string teacherAvatar;
        private HomeworkReddot homeworkReddot;
        private long accessMyworkTime;
        private MyWorkLatestInfo latestInfo;
        /// <summary>
        /// Homework per unit and unit data per unit; haveGetUnitData records keys already fetched.
        /// </summary>
        private Dictionary<int, List<MyWorkShowData>> unitHomeWorkDic = new Dictionary<int, List<MyWorkShowData>>();
        private Dictionary<int, MyWorkUnitData> unitDataDic = new Dictionary<int, MyWorkUnitData>();
        private HashSet<string> haveGetUnitData = new HashSet<string>();
        /// <summary>
        /// Indexes for voice, image and text items.
        /// </summary>
        private int voiceIndex;
        private int imageIndex;
        private int textIndex;

        /// <summary>
        /// Whether an IM message comes from the teacher of the cached class: the sender is
        /// "teacher:&lt;teacherId&gt;", the form in which messages to the teacher are addressed.
        /// False while no class info is loaded.
        /// </summary>
        public bool IsCurrentTeacherMsg(string sender)
        {
            // False while no class info is cached, even for a "teacher:" sender.
            return _classInfo != null && sender == $"teacher:{_classInfo.teacherId}";
        }

        /// <summary>
        /// The class's link-mic mark for the current lesson as FetchLinkTagAsync last read it:
        /// its number (1 means the learner is linked first), or 0 when there is none.
        /// </summary>
        public int GetLinkPriority()
        {
            // An empty or non-numeric tag also gives 0; "2" gives 2.
            return int.TryParse(_currentLinkTag, out var priority) ? priority : 0;
        }

        /// <summary>1 while the learner is in a voice call with the teacher, else 0.</summary>
        public int GetIsInCall()
        {
            // Any non-empty channel name counts as being in a call.
            return string.IsNullOrEmpty(ConnectMicphoneChannelName) ? 0 : 1;
        }

        /// <summary>The class teacher's nickname from the cached class info (empty before it is fetched).</summary>
        public string TeacherName => _classInfo?.teacherNickName ?? string.Empty;

        /// <summary>The class teacher's avatar URL from the cached class info (empty before it is fetched).</summary>
        public string TeacherAvatar => _classInfo?.teacherAvatarUrl ?? string.Empty;

        /// <summary>Which build of the app this is; the partner build asks the learning APIs with the student's id.</summary>
        public static AppSourceEnum Source = AppSourceEnum.Default;

        /// <summary>Whether the partner build shows its children's content (then it asks as the app's own build does).</summary>
        public static bool KidsContent;

        /// <summary>The homework data of a unit fetched so far, or null.</summary>
        public MyWorkUnitData GetUnitData(int unitId)
        {
            // TryGetValue leaves data null for a unit that has not been fetched.
            unitDataDic.TryGetValue(unitId, out var data);
            return data;
        }

        #endregion
    }
}
