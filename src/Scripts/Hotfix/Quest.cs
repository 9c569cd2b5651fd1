/*
 * Builds one quest from server JSON. FromJson reads the ids, times and coins, maps the taskType
 * and taskGroup strings to QuestType and QuestModule, and works out Status from the finished,
 * expired and started flags. It then hands the same JSON to QuestConfig, which supplies Name,
 * Description and ConditionDesc. Title and TypeName join QuestHelper's type name with
 * SameTypeIndex and the config name. Name, Description and ConditionDesc dereference QuestConfig,
 * so FromJson must have succeeded before they are read.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class Quest
    {
        public int Id { get; set; }
        public long UserId { get; set; }
        public int ClassId { get; set; }
        public int UnitId { get; set; }
        
        public int TemplateId { get; set; }
        public int CourseLevel { get; set; }
        public int UnitSequence { get; set; }
        
        public long UnlockTime { get; set; }
        public long BeginTime { get; set; }
        public long FinishTime { get; set; }
        public long ExpireTime { get; set; }
        public int MortonTaskId { get; set; }

        /// <summary>
        /// FromJson never assigns BigType, so it keeps this default.
        /// </summary>
        public QuestBigType BigType { get; set; } = QuestBigType.WeeklyStudy;
        public QuestModule Module { get; set; }
        public QuestType Type { get; set; }
        public string ServerModuleName { get; private set; }
        public string ServerTypeName { get; private set; }

        /// <summary>
        /// DetermineStatus never returns Locked, so a quest stays Locked only until FromJson runs.
        /// </summary>
        public QuestStatus Status { get; set; } = QuestStatus.Locked;

        public string Name => QuestConfig.name;
        public string Description => QuestConfig.desc;
        public int RewardCoins { get; set; }
        public int RewardedCoins { get; set; }

        public QuestConfig QuestConfig { get; set; }

        public string Icon => QuestHelper.GetIconByType(Type);

        /// <summary>
        /// Expired quests that were finished still count as completed.
        /// </summary>
        public bool IsCompleted => Status == QuestStatus.Completed || Status == QuestStatus.ExpiredCompleted;

        public int SameTypeIndex { get; set; }
        public string TypeName
        {
            get
            {
                var typeName = QuestHelper.GetNameByType(Type);
                // An index of 0 or less gives the bare type name. For example, PreClassPractice
                // with index 2 gives that type's name followed by "2".
                return SameTypeIndex > 0 ? $"{typeName}{SameTypeIndex}" : $"{typeName}";
            }
        }

        public string Title
        {
            get
            {
                // When both parts are non-empty they are joined with a hyphen. Otherwise TypeName
                // is used if it is non-empty, else Name, which may itself be null or empty.
                return !string.IsNullOrEmpty(TypeName) && !string.IsNullOrEmpty(Name)
                    ? TypeName + "-" + Name
                    : !string.IsNullOrEmpty(TypeName) ? TypeName : Name;
            }
        }

        public string ConditionDesc
        {
            get
            {
                if (QuestConfig.CompletionCondition != null)
                {
                    // Appends a fixed suffix to the condition's own description. The fixed
                    // fallback text is used when the config has no recognised completion
                    // condition.
                    return QuestConfig.CompletionCondition.Desc + "得";
                }

                return "完成任务获得奖励";
            }
        }
        
        public int RuntimeRewardCoins
        {
            get 
            {
                // An expired, unfinished quest reports zero coins, so widgets show +0 while
                // RewardCoins keeps the server value.
                if (Status == QuestStatus.ExpiredIncomplete)
                {
                    return 0;
                }
                return RewardCoins;
            }
        }

        public void FromJson(JsonData json)
        {
            Id = json.ReadInt("id");
            MortonTaskId = json.ReadInt("mortonTaskId");
            UserId = json.ReadLong("userId");
            ClassId = json.ReadInt("classId");
            UnitId = json.ReadInt("unitId");
            // The second argument is the fallback, so a missing key gives -1 for these three.
            TemplateId = json.ReadInt("templateId", -1);
            CourseLevel = json.ReadInt("courseLevel", -1);
            UnitSequence = json.ReadInt("unitSequence", -1);
            ServerTypeName = json.ReadString("taskType");
            // With no taskGroup the value "PRE" is used; ModuleFromString maps it, and every other
            // value except "POST", to PreClass.
            ServerModuleName = json.ReadString("taskGroup", "PRE");

            Type = TypeFromString(ServerTypeName);
            Module = ModuleFromString(ServerModuleName);

            RewardCoins = json.ReadInt("coins");
            // RewardedCoins mirrors RewardCoins only when coinIssued is positive; otherwise it is
            // 0.
            RewardedCoins = json.ReadInt("coinIssued") > 0 ? RewardCoins : 0;

            // Time strings become timestamps in seconds. UnlockTime and FinishTime are not set
            // anywhere in FromJson.
            BeginTime = json.ReadString("beginTime").ToDateTime().DateTimeToTimeStampSeconds();
            ExpireTime = json.ReadString("expireTime").ToDateTime().DateTimeToTimeStampSeconds();

            Status = DetermineStatus(json);
            // A missing taskConfig throws only after every other field has been assigned, leaving
            // the object partly filled.
            if (json.ContainsKey("taskConfig"))
            {
                QuestConfig = new QuestConfig();
                // The whole quest JSON is passed, not just taskConfig, because QuestConfig reads
                // taskConfig itself and also reads taskType from the outer object.
                QuestConfig.FromJson(json);
            }
            else
            {
                throw new System.Exception($"Quest Id={Id} exist no taskConfig");
            }
        }

        public static QuestModule ModuleFromString(string str)
        {
            switch (str)
            {
                case "POST":
                    return QuestModule.PostClass;
                default:
                    return QuestModule.PreClass;
            }
        }
        
        public static QuestType TypeFromString(string str)
        {
            switch (str)
            {
                case "PRE_PREVIEW":
                    return QuestType.PreClassPreview;
                case "PRE_PRACTICE":
                    return QuestType.PreClassPractice;
                case "POST_CONSOLIDATION":
                    return QuestType.ConsolidationPractice;
                case "POST_SUMMARY":
                    return QuestType.PostClassSummary;
                case "CORRECT_MISTAKE":
                    return QuestType.CorrectMistake; 
                // Unknown type strings are logged and treated as PreClassPractice, so they get
                // that icon and name.
                default:
                    HotLog.Debug("[QuestManager] not supported type " + str);
                    return QuestType.PreClassPractice;
            }
        }

        /// <summary>
        /// The flags are checked in a fixed order: finished beats expired, and expired beats
        /// started. For example, finished=0, expired=1, started=1 gives ExpiredIncomplete, and
        /// finished=1, expired=1 gives ExpiredCompleted.
        /// </summary>
        private QuestStatus DetermineStatus(JsonData data)
        {
            var isFinished = data.ReadInt("finished") > 0;
            if (isFinished)
            {
                var isExpired = data.ReadInt("expired") > 0;
                if (isExpired)
                {
                    return  QuestStatus.ExpiredCompleted;
                }
                
                return  QuestStatus.Completed;
            }

            var isExpired1 = data.ReadInt("expired") > 0;
            if (isExpired1)
            {
                return QuestStatus.ExpiredIncomplete;
            }

            // A missing started key reads as 0, which gives UnlockedIncomplete.
            var isStarted = data.ReadInt("started", 0) > 0;
            if (isStarted)
            {
                return QuestStatus.UnlockedInProgress;
            }

            return QuestStatus.UnlockedIncomplete;
        }
    }
}
