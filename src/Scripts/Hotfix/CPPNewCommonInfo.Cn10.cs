using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>What the C++ IDE's registration reads from the lesson and keeps for the view.</summary>
    public partial class CPPNewCommonInfo
    {
        /// <summary>The lesson's IDE settings (version, platform, debug management).</summary>
        public CppNewLessonInfo info = new CppNewLessonInfo();

        /// <summary>What the lesson's program needs (plain, MQTT, socket).</summary>
        public CppJudgeDemandInformation judgeDemandInformation = new CppJudgeDemandInformation();

        /// <summary>The MQTT servers of the lesson's test items.</summary>
        public CppOverMqttData overMqttData = new CppOverMqttData();

        /// <summary>The course data the debugger is given.</summary>
        public CppCodeCommonCourseInfo cppCodeCommonCourseInfo = new CppCodeCommonCourseInfo();

        /// <summary>The outline tip's video item (camera or video).</summary>
        public CppOutlineTipVideoItemView outlineTipVideoItemView = new CppOutlineTipVideoItemView();

        /// <summary>The IDE view that shows this lesson (see <see cref="RetriveIdeViewController"/>).</summary>
        public ICodeIdeViewController IdeViewController { get; private set; }

        /// <summary>Whether the loading window is showing for this lesson, and who asked for it.</summary>
        public bool isLoadingShown;
        public string loadingFrom;

        /// <summary>Shows or hides the loading window; <paramref name="from"/> names the caller.</summary>
        public void showLoading(bool show, string from)
        {
            loadingFrom = from;
            if (show == isLoadingShown)
            {
                return;
            }
            isLoadingShown = show;
            if (show)
            {
                VeryFacade.Instance.ShowWindowAsync(HotViewName.PopupLoadingView).Forget();
            }
            else
            {
                VeryFacade.Instance.HideWindowAsync(null, HotViewName.PopupLoadingView).Forget();
            }
        }

        /// <summary>Clears the lesson's serialized rule settings before the page sends them again.</summary>
        public void overLuaSerialize()
        {
            jsBuiltIns.Clear();
            jsRegexes.Clear();
            commonStr.Clear();
            commonInt.Clear();
        }

        /// <summary>The names of the page's built-in functions (filled as the page reports them).</summary>
        public List<string> jsBuiltIns = new List<string>();

        /// <summary>The grammar-check patterns that the page reports.</summary>
        public List<string> jsRegexes = new List<string>();

        /// <summary>Shared text and number settings of the IDE.</summary>
        public Dictionary<string, string> commonStr = new Dictionary<string, string>();
        public Dictionary<string, int> commonInt = new Dictionary<string, int>();

        /// <summary>Starts a fresh list of the page's built-in functions.</summary>
        public void GetJsBuiltIns()
        {
            jsBuiltIns.Clear();
        }

        /// <summary>Starts a fresh list of the grammar-check patterns.</summary>
        public void GetJsRegexFromWeb()
        {
            jsRegexes.Clear();
        }

        /// <summary>Takes the lesson's own text settings.</summary>
        public void GetCommonStr()
        {
            commonStr["chapterName"] = chapterName ?? string.Empty;
            commonStr["courseICON"] = courseICON ?? string.Empty;
        }

        /// <summary>Takes the lesson's own number settings.</summary>
        public void GetCommonInt()
        {
            commonInt["spaceIndentCount"] = spaceIndentCount;
            commonInt["studentExtraIndentCount"] = studentExtraIndentCount;
        }

        /// <summary>The lesson's code template: the first template's content, else the raw template text.</summary>
        public string QueryTemplateText()
        {
            if (codeTemplates != null && codeTemplates.Count > 0 && !string.IsNullOrEmpty(codeTemplates[0].content))
            {
                return codeTemplates[0].content;
            }
            return codeStrTemplates ?? string.Empty;
        }

        /// <summary>Keeps the IDE view that shows this lesson.</summary>
        public void RetriveIdeViewController(ICodeIdeViewController controller)
        {
            IdeViewController = controller;
        }

        /// <summary>Logs that the IDE entered with joint debugging (the lesson and session it belongs to).</summary>
        public void RecordJointDebuggingUpload()
        {
            if (!isEnableDebugMode)
            {
                return;
            }
            IL2Log.LogOnline("joint debugging: lesson " + lessonId + " class " + classId + " session " + sessionId, "CPPNewCommonInfo");
        }
    }
}
