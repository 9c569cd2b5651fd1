/*
 * Nested data types of AppProxy: lazy loaders for achievement art and sound, dialing-code entries
 * parsed from server JSON, a hardware status snapshot with a battery level mapping, paging state
 * for live classes, and per-student state for small groups inside a big class. Each asset loader
 * first checks its cached field and only then starts an AssetLoader and awaits it, so once a load
 * has filled the field, later calls return without loading again. The JSON readers turn server
 * items into plain fields; AreaCode logs and reports parse failures instead of throwing them.
 */
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using DG.Tweening;
using System;
using Dravilix.Morton3D.Player;
using ScratchIDE.Proxy;
using Object = UnityEngine.Object;
using Hetu.IDE;
using FairyGUI;
using VeryFS.Creation.Common;
using static VeryFS.Framework.Runtime.AssetLoader;
using VeryFS.Utilities.Async;
using ZXing.Datamatrix.Encoder;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {

        //宝物信息
        public partial class AchievementGroup
        {
            /// <summary>
            /// Loads the prefab at achievement/character/{id}.prefab only while characterPrefab is
            /// null; if the loaded asset is not a GameObject, the as cast yields null, the field
            /// stays null and the next call tries again.
            /// </summary>
            public async FSTask LoadAchievementCharacterPrefab()
            {
                if (characterPrefab == null)
                {
                    GameObject gameObject;
                    AssetLoader assetLoader;
                    // For id 5 the path becomes "achievement/character/5.prefab".
                    assetLoader = AssetLoader.StartLoad($"achievement/character/{id}" + ".prefab", null, true, false);
                    gameObject = await assetLoader.WaitForCompletion() as GameObject;
                    characterPrefab = gameObject;
                    gameObject = null;
                    assetLoader = null;
                }

            }

            /// <summary>
            /// Same pattern as the prefab loader, filling bg from achievement/bg/{id}.jpg; a result
            /// that is not a Texture2D leaves bg null.
            /// </summary>
            public async FSTask LoadAchievementBackgroundTexture()
            {
                if (bg == null)
                {
                    Texture2D texture2D;
                    AssetLoader assetLoader;
                    assetLoader = AssetLoader.StartLoad($"achievement/bg/{id}" + ".jpg", null, true, false);
                    texture2D = await assetLoader.WaitForCompletion() as Texture2D;
                    bg = texture2D;
                    texture2D = null;
                    assetLoader = null;
                }

            }


        }
        //成就详情
        public class Achievement
        {
            //ID
            public int id;
            //分组;
            public int groupId;
            //称号
            public string name;
            //描述
            public string desc;
            //图片
            public Texture2D image;
            //达成条件
            public string conditionType;
            //达成条件参数
            public string conditionValue;
            //达成条件文本
            public string conditionText;
            //奖励
            public int rewardPoint;
            //音乐
            public string audio;
            //是否已经解锁
            public bool unlock;
            /// <summary>Whether it was unlocked before the latest recount.</summary>
            public bool wasUnlock;
            //是否是新成就
            public bool isNew;

            /// <summary>
            /// Fills image from achievement/image/{id}.png only when it is still null, so a texture
            /// set elsewhere is kept.
            /// </summary>
            public async FSTask LoadImage()
            {
                if (image == null)
                {
                    Texture2D texture2D;
                    AssetLoader assetLoader;
                    assetLoader = AssetLoader.StartLoad($"achievement/image/{id}" + ".png", null, true, false);
                    texture2D = await assetLoader.WaitForCompletion() as Texture2D;
                    image = texture2D;
                    texture2D = null;
                    assetLoader = null;
                }
            }

            /// <summary>
            /// Loads a sound only when audio is empty; a path already set by other code is left
            /// alone and not loaded here. Because audio is assigned before the await, a second call
            /// made while the first load is pending skips loading.
            /// </summary>
            public async FSTask LoadAudio()
            {
                if (string.IsNullOrEmpty(audio))
                {
                    // For id 12 this gives "achievement/audio/12.mp3".
                    audio = $"achievement/audio/{id}.mp3";
                    await AudioModule.LoadSound(audio);
                };
            }
        }

        /// <summary>
        /// Pairs a control group ID with an experimental group ID for an A/B test.
        /// </summary>
        class AbTestGroupData
        { //测试 对照组与实验组数据
            public int ControlGroupID;//对照组
            public int ExperimentalGroupID;//实验组
            public AbTestGroupData(int controlGroupID, int experimentalGroupID)
            {
                ControlGroupID = controlGroupID;
                ExperimentalGroupID = experimentalGroupID;
            }

        }

        class FileAttr
        {
            public int id;
            public string url;
        }

        public class AreaCode
        {
            public int id;
            public string country;
            public string name;
            public string shortName;
            public int code;
            public bool show = true;
            /// <summary>The country name in pinyin, used to sort and search the list.</summary>
            public string pinyin;

            /// <summary>An empty entry, to be filled by <see cref="TryParse"/>.</summary>
            public AreaCode()
            {
            }

            /// <summary>
            /// A parse failure is logged by Parse and not reported here, so the entry may be left
            /// partly filled.
            /// </summary>
            public AreaCode(JsonData data)
            {
                Parse(data);
            }

            /// <summary>
            /// An entry built in code (the offline fallback); codeText is the dialing code as
            /// text, e.g. "86".
            /// </summary>
            public AreaCode(int id, string country, string name, string codeText, string pinyin, string shortName)
            {
                this.id = id;
                this.country = country;
                this.name = name;
                // Text that is not a whole number, such as "86a", leaves code at 0 instead of
                // throwing.
                int.TryParse(codeText, out this.code);
                this.pinyin = pinyin;
                this.shortName = shortName;
            }

            /// <summary>
            /// Fills the entry from one item of the server's area list; false when a key is
            /// missing or a number is bad (the fields read before the failure keep their values).
            /// </summary>
            public bool TryParse(JsonData data)
            {
                return Parse(data);
            }

            /// <summary>
            /// Reads country, name, code, short and id in that order; an exception at any step is
            /// caught, so the fields read before it keep their new values and the rest keep their
            /// old ones.
            /// </summary>
            private bool Parse(JsonData data)
            {
                try
                {
                    this.country = data["country"].ToString();
                    this.name = data["name"].ToString();
                    this.code = int.Parse(data["code"].ToString());
                    this.shortName = data["short"].ToString();
                    // When "id" is absent, the code text is passed as the default, so an entry
                    // with code 86 and no id gets id 86.
                    this.id = int.Parse(data.ReadString("id",code.ToString()));
                    if (data.ContainsKey("frontShow"))
                    {
                        // Only the exact text "1" shows the entry; when the key is absent, show
                        // keeps its current value, which is true for a new entry.
                        show = data["frontShow"].ToString() == "1";
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Debug.LogFormat("AreaCode parse error:" + e.ToString());
                    return false;
                }
            }

            /// <summary>
            /// True only for dialing code 86; a null entry gives false.
            /// </summary>
            public static bool MainLand(AreaCode areaCode)
            {
                if (areaCode == null)
                {
                    return false;
                }

                return areaCode.code == 86;
            }
        }

       

        public class UploadFaceErrCode
        {
            public const int MultiFace = 15206;
        }


        public partial class HardwareOnlineInfo : IHardwareOnlineInfo
        {
            public string MacAddress { get; private set; }

            private int Electricity;

            public string DeviceName { get; private set; }
            public bool IsOnline { get; private set; }

            /// <summary>
            /// Maps the raw battery value to a level: 40 or more gives 1, 38 to 39 gives 2, and
            /// below 38 (including a missing battery read as 0) gives 3. For example, 39 gives 2
            /// and 37 gives 3.
            /// </summary>
            public int ElectricityLevel
            {
                get
                {
                    switch (Electricity)
                    {
                        case < 40 and >= 38: { return 2; }
                        case < 38: { return 3; }
                        default: { return 1; }
                    }
                }
            }

            /// <summary>
            /// Missing string keys become empty text, and IsOnline is true only when status is
            /// exactly "online".
            /// </summary>
            public static HardwareOnlineInfo FromJson(JsonData jsonData)
            {
                var hardwareOnlineInfo = new HardwareOnlineInfo();
                hardwareOnlineInfo.MacAddress = jsonData.ReadString("macAddress", "");
                hardwareOnlineInfo.DeviceName = jsonData.ReadString("hardwareName", "");
                hardwareOnlineInfo.IsOnline = jsonData.ReadString("status", "") == "online";
                // The "info" object is read directly, with no default, while a missing battery
                // inside it becomes 0.
                hardwareOnlineInfo.Electricity = jsonData["info"].ReadInt("battery", 0);
                return hardwareOnlineInfo;
            }
        }


        /// <summary>
        /// Paging state for live class lists, with a default page size of 21.
        /// </summary>
        public class LiveClassPageInfo
        {
            public int current;
            public int pageSize = 21;
            public int totalCount;

            public LiveClassPageInfo(int current, int pagesize= 21)
            {

                this.current = current;
                this.pageSize = pagesize;
            }

            /// <summary>
            /// Restores the page size to 21 even when the object was built with another size.
            /// </summary>
            public void Clear()
            {
                current = 0;
                totalCount = 0;
                pageSize = 21;
            }
        }

        /// <summary>
        /// The static fields are shared by every instance and hold totals for the current big-class
        /// session, while the instance fields describe one student's video, name, avatar and UI
        /// component.
        /// </summary>
        public class StudentBigClassSmallGroupData
        {
            #region static
            public static float BeginTime;//大课中小组开始时间
            public static int AllCount = 0;//本次累计 所有在线人数（不含老师）
            /// <summary>
            /// 本次累计 进入教室中所有真实人数   真实是指不是离线模型。
            /// </summary>
            public static int RealCount = 0;
            /// <summary>
            /// 本次 进入教室中所有真实人数   的所有uid的拼接字符串 逗号隔开
            /// </summary>
            public static string RealUids;
            #endregion

            public int ObjectId;
            public RtcVideoSurface Video;
            public string Name;
            public string VideoSourceName = string.Empty;//视图成功时 记录视图名称。可用来判断该视图是否独有，独有时才允许释放视图
            private string m_avatar;
            public string Avatar
            {
                set
                {
                    // Stores the value after AvatarAddSuffix, so the getter returns the suffixed
                    // form, not the text that was assigned.
                    m_avatar = AppProxy.AvatarAddSuffix(value);
                }
                get
                {
                    return m_avatar;
                }
            }

            public GComponent Com;
        }
    }
}
