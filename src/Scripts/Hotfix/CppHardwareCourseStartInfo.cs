using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the hardware C++ IDE is opened with: the course and its project, the draft, the board
    /// the code is meant for, and the editor options. The question template fills it from the
    /// course config; the IDE refreshes the project part from the package's project.json.
    /// </summary>
    public class CppHardwareCourseStartInfo
    {
        /// <summary>One choice of the question; state 0 marks the chosen one, target names its file.</summary>
        public class QuestionOption
        {
            public int state;
            public string target;
        }

        /// <summary>The question's choices, as project.json gives them under "questionInfo".</summary>
        public class QuestionInfo
        {
            public List<QuestionOption> options = new List<QuestionOption>();
        }

        public string courseID;
        public string courseName;
        public string unitName;
        public string projectUrl;
        public string sb3Url;
        public string draftUrl;
        public string freeCreationCover;
        public bool isFreeCreation;
        public bool isLocal;
        public bool isHomework;
        public bool isEditHomework;

        /// <summary>The board the code is meant for, and the lowest firmware version it needs.</summary>
        public string matchBoard;
        public string minVersion;

        public PythonIDEMode pythonIdeMode = PythonIDEMode.PythonOnly;
        public PythonCodeRunMode codeRunMode = PythonCodeRunMode.DOWNLOAD;
        public bool deviceCodeFinalRun;
        public bool isFinalRun;
        public bool openFileVisible = true;
        public bool saveFileVisible = true;
        public bool autoTranslatePunctuation;
        public bool lockEnglishInput;
        public bool inputCursorEnableInDraft;
        public bool UseQuickInputDefault;
        public List<CodeCommonTemplate> CodeTemplates = new List<CodeCommonTemplate>();
        public PrefabCode prefabCode;
        public QuestionInfo questionInfo = new QuestionInfo();

        /// <summary>
        /// Takes the project part from the package's project.json: each key that is present
        /// replaces the value, a missing one keeps it.
        /// </summary>
        public void UpdateValue(JsonData cfg)
        {
            if (cfg == null || !cfg.IsObject)
                return;
            if (cfg.ContainsKey("matchBoard")) matchBoard = cfg["matchBoard"]?.ToString();
            if (cfg.ContainsKey("minVersion")) minVersion = cfg["minVersion"]?.ToString();
            if (cfg.ContainsKey("pythonIdeMode"))
                pythonIdeMode = cfg["pythonIdeMode"].ToString() == PythonIDEMode.PythonAndScratch.ToString() ? PythonIDEMode.PythonAndScratch : PythonIDEMode.PythonOnly;
            if (cfg.ContainsKey("codeRunMode"))
                codeRunMode = cfg["codeRunMode"].ToString() == PythonCodeRunMode.REALTIME.ToString() ? PythonCodeRunMode.REALTIME : PythonCodeRunMode.DOWNLOAD;
            if (cfg.ContainsKey("deviceCodeFinalRun")) deviceCodeFinalRun = ReadBool(cfg["deviceCodeFinalRun"]);
            if (cfg.ContainsKey("isFinalRun")) isFinalRun = ReadBool(cfg["isFinalRun"]);
            if (cfg.ContainsKey("openFileVisible")) openFileVisible = ReadBool(cfg["openFileVisible"]);
            if (cfg.ContainsKey("saveFileVisible")) saveFileVisible = ReadBool(cfg["saveFileVisible"]);
            if (cfg.ContainsKey("autoTranslatePunctuation")) autoTranslatePunctuation = ReadBool(cfg["autoTranslatePunctuation"]);
            if (cfg.ContainsKey("prefabCode") && cfg["prefabCode"] != null) prefabCode = PrefabCode.ParseFromJsonData(cfg["prefabCode"]);
            if (cfg.ContainsKey("questionInfo") && cfg["questionInfo"] != null && cfg["questionInfo"].ContainsKey("options"))
            {
                questionInfo = new QuestionInfo();
                foreach (JsonData item in cfg["questionInfo"]["options"])
                {
                    questionInfo.options.Add(new QuestionOption
                    {
                        state = item.ContainsKey("state") ? int.Parse(item["state"].ToString()) : 0,
                        target = item.ContainsKey("target") ? item["target"]?.ToString() : null,
                    });
                }
            }
        }

        private static bool ReadBool(JsonData value)
        {
            return value != null && (value.IsBoolean ? (bool)value : value.ToString() == "true");
        }

        public override string ToString()
        {
            return $"courseID={courseID} courseName={courseName} unitName={unitName} projectUrl={projectUrl} sb3Url={sb3Url} draftUrl={draftUrl} "
                + $"isFreeCreation={isFreeCreation} isLocal={isLocal} isHomework={isHomework} isEditHomework={isEditHomework} "
                + $"matchBoard={matchBoard} minVersion={minVersion} pythonIdeMode={pythonIdeMode} codeRunMode={codeRunMode}";
        }
    }
}
