using System;
using System.IO;
using LitJson;
using Scripts.Hotfix;

namespace Scripts.Application.Settings
{
    /// <summary>
    /// The version switchers and A/B test results that the launcher fetched for this user, kept in
    /// <c>version-switcher.json</c> under the persistent data path:
    /// <c>{"abTestBatchGroup": [true, false, …], "switchers": {"KEY": value, …}}</c>; and the feature
    /// flags that AppProxy sets from them at start-up.
    /// </summary>
    public class VersionSwitcherSettings
    {
        /// <summary>The file the launcher keeps the fetched switchers in.</summary>
        public const string FileName = "version-switcher.json";

        private static VersionSwitcherSettings s_inst;

        private JsonData _data;

        /// <summary>The single instance (its file is read when it is first asked for).</summary>
        public static VersionSwitcherSettings Inst
        {
            get
            {
                if (s_inst == null)
                {
                    s_inst = new VersionSwitcherSettings();
                    s_inst.SwitcherJsonInit();
                }
                return s_inst;
            }
        }

        public bool UseOldProductCoursePage { get; set; }
        public bool UseNewProductCoursePage { get; set; }
        public bool JumpToLearningByOutClass { get; set; }
        public bool InitPathByOutClass { get; set; }
        public bool InitPathByOutClassUseCache { get; set; }
        public bool InitPathByOutClassActivityUseCache { get; set; }
        public bool UseNewCompetition { get; set; }
        public bool EnableModeChange { get; set; }
        public bool EnableQuestionV2 { get; set; }
        public bool EnableQuestionV2V2 { get; set; }
        public bool EnableAnswerFilterV2 { get; set; }
        public bool SkipClassUseHomeEntrance { get; set; }
        public bool ProductClassEnableProductsInfoV2 { get; set; }
        public bool ProductClassDisableProductsInfoV3 { get; set; }
        public bool WorksExportSmallWindowStyle { get; set; }
        public bool MainShopAndUnlockCampNotEnable { get; set; }
        public bool EnableSkipClassOutsideLearningPageRefactored { get; set; }
        public bool IsDesktopTabletMode { get; set; }
        public bool IsNewLevelUpPage { get; set; }
        public bool IsEnableNewSkipClassPopup { get; set; }
        public bool IsEnableNewSkipClassPopupNoRefund { get; set; }
        public bool IsEnableTaskPointsOpt { get; set; }
        public bool IsEnableLotteryMedalConvert { get; set; }
        public bool IsNewPersonalCenterPage { get; set; }
        public bool IsNewPersonalCenterClassesPage { get; set; }
        public bool EnableExamPaperCardIdV2 { get; set; }
        public bool EnableExamPaperActiveId { get; set; }
        public bool IsWorksMyWorksShopping { get; set; }
        public bool ShowProgrammingAnalyzeUsefulClickEvent { get; set; }
        public bool IsEnableSkipClassTrailDefaultSelectIndex { get; set; }
        public bool IsEnableAccelerateMathTrailClass { get; set; }
        public bool IsEnableApplyNewChineseDailyTask { get; set; }

        /// <summary>(Re)reads the switchers from the file; a missing or unreadable file leaves none.</summary>
        public void SwitcherJsonInit()
        {
            _data = null;
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, FileName);
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                _data = JsonMapper.ToObject(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[VersionSwitcherSettings] " + path + " is not JSON: " + e.Message);
            }
        }

        /// <summary>
        /// The A/B test results as a JSON array of booleans, indexed by AppProxy.EABTestBatchType.
        /// With none fetched, every experiment is off (an array of false, one for each experiment).
        /// </summary>
        public string GetAbTestBatchGroupJson()
        {
            JsonData group = Read("abTestBatchGroup");
            if (group != null && group.IsArray)
            {
                return group.ToJson();
            }
            int count = Enum.GetValues(typeof(AppProxy.EABTestBatchType)).Length;
            return JsonMapper.ToJson(new bool[count]);
        }

        /// <summary>The switcher <paramref name="key"/> as JSON text, or <paramref name="defaultValue"/> if there is none.</summary>
        public string GetSwitcherJson(string key, string defaultValue)
        {
            JsonData value = ReadSwitcher(key);
            if (value == null)
            {
                return defaultValue;
            }
            return value.IsString ? (string)value : value.ToJson();
        }

        /// <summary>Whether the switcher <paramref name="key"/> is on (true, a non-zero number or "true"); false if there is none.</summary>
        public bool GetSwitcher(string key)
        {
            JsonData value = ReadSwitcher(key);
            if (value == null)
            {
                return false;
            }
            if (value.IsBoolean)
            {
                return (bool)value;
            }
            if (value.IsInt)
            {
                return (int)value != 0;
            }
            if (value.IsLong)
            {
                return (long)value != 0;
            }
            if (value.IsString)
            {
                string text = (string)value;
                return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        private JsonData ReadSwitcher(string key)
        {
            JsonData switchers = Read("switchers");
            if (switchers == null || !switchers.IsObject || !switchers.ContainsKey(key))
            {
                return null;
            }
            return switchers[key];
        }

        private JsonData Read(string key)
        {
            if (_data == null || !_data.IsObject || !_data.ContainsKey(key))
            {
                return null;
            }
            return _data[key];
        }
    }
}
