using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ScratchIDE.Proxy;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Application
{
    /// <summary>
    /// The app's side of the block (Scratch) IDE: what the screens hand the IDE before it loads
    /// (course ids, project URL, mode, host, options, callbacks) and what they ask it later
    /// (project bytes, variables, errors, run state). The IDE page itself is not here, so this
    /// keeps what it is given and answers from that: the project is what was saved or loaded,
    /// variables are what was set, and nothing runs on its own. The IDE is the scene
    /// "LoadingScene": loaded after a project was handed over or for a preview, it opens that
    /// project (the draft, else the project URL, else the preview's file or URL, else a new empty
    /// project) and reports the load's start and end to the listener; a project that is not there
    /// is reported as IDE_PROJECT_DATA_GET_FAIL, then IDE_QUIT_FROM_ERR. The learner's work on it
    /// is the project file that HOTFIX_SB3_EDIT names, if any: the IDE then holds that, changed.
    /// </summary>
    public static class ScratchIDEProxy
    {
        /// <summary>The scene the block IDE runs in.</summary>
        private const string IDESceneName = "LoadingScene";

        /// <summary>A new project: a stage with nothing on it (the project.json of an .sb3 file).</summary>
        private const string NewProjectJson = "{\"targets\":[{\"isStage\":true,\"name\":\"Stage\",\"variables\":{},\"lists\":{},"
            + "\"broadcasts\":{},\"blocks\":{},\"comments\":{},\"currentCostume\":0,\"costumes\":[],\"sounds\":[],\"volume\":100,"
            + "\"layerOrder\":0}],\"monitors\":[],\"extensions\":[],\"meta\":{\"semver\":\"3.0.0\"}}";

        /// <summary>Whether a project was handed over (InitializeIDEData) and not yet opened.</summary>
        private static bool _projectGiven;

        static ScratchIDEProxy()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == IDESceneName && (_projectGiven || PreviewSource() != null))
                {
                    _projectGiven = false;
                    OpenProject();
                }
            };
        }

        /// <summary>The IDE opens the project it was given and tells the listener when it starts and ends.</summary>
        private static async void OpenProject()
        {
            Callbacks.OnLoadProjectStart?.Invoke();
            string url = !string.IsNullOrEmpty(DraftUrl) ? DraftUrl : !string.IsNullOrEmpty(ProjectUrl) ? ProjectUrl : PreviewSource();
            byte[] data = null;
            if (IDEGUI.Context.isOpenLocal && url == IDEGUI.Context.projectLocalPath)
            {
                data = File.Exists(url) ? File.ReadAllBytes(url) : null;
            }
            else if (!string.IsNullOrEmpty(url))
            {
                UnityWebRequest request = UnityWebRequest.Get(url);
                await request.SendWebRequest();
                if (request.result == UnityWebRequest.Result.Success)
                {
                    data = request.downloadHandler.data;
                }
            }
            if (data == null && !string.IsNullOrEmpty(url))
            {
                // The project is not there: the IDE reports that it could not get its data and
                // quits from the error (the course stage and homework screens handle both).
                VeryFacade.Instance.SendNotification("IDE_PROJECT_DATA_GET_FAIL", url);
                VeryFacade.Instance.SendNotification("IDE_QUIT_FROM_ERR");
                return;
            }
            _project = data ?? NewProject();
            Sb3Changed = false;
            Callbacks.OnLoadProjectEnd?.Invoke();
            // The learner's work in the IDE: HOTFIX_SB3_EDIT names the project file it turns the
            // opened project into (unset: the learner changes nothing).
            string edited = Environment.GetEnvironmentVariable("HOTFIX_SB3_EDIT");
            if (!string.IsNullOrEmpty(edited) && File.Exists(edited))
            {
                _project = File.ReadAllBytes(edited);
                Sb3Changed = true;
            }
        }

        /// <summary>What a preview (PreviewSB3Command) opens: its local file, else its chapter's URL; null if none.</summary>
        private static string PreviewSource()
        {
            string source = IDEGUI.Context.isOpenLocal ? IDEGUI.Context.projectLocalPath : IDEGUI.Data.DataManager.Instance.Chapter?.chapterUrl;
            return string.IsNullOrEmpty(source) ? null : source;
        }

        /// <summary>An .sb3 file holding only <see cref="NewProjectJson"/>.</summary>
        private static byte[] NewProject()
        {
            var file = new MemoryStream();
            using (var zip = new ZipArchive(file, ZipArchiveMode.Create, true))
            {
                using (Stream entry = zip.CreateEntry("project.json").Open())
                {
                    byte[] json = Encoding.UTF8.GetBytes(NewProjectJson);
                    entry.Write(json, 0, json.Length);
                }
            }
            return file.ToArray();
        }

        /// <summary>Notification with the upload progress of a homework project.</summary>
        public const string EVT_HOMEWORK_UPLOAD_PROGRESS = "EVT_HOMEWORK_UPLOAD_PROGRESS";

        /// <summary>Notification that the IDE wants a message box shown.</summary>
        public const string EVT_IDE_SHOW_MSG_BOX = "EVT_IDE_SHOW_MSG_BOX";

        /// <summary>What the IDE is opened for; it decides the IDE's layout and saving.</summary>
        public enum IDEMode
        {
            DEFAULT,
            Normal,
            CLASS,
            ClassMode,
            HOMEWORK,
            TeacherNoteMode,
            EXAM,
            SUBMIT,
            FREE_CREATION,
            AuthoringV1,
            Create,
            EDIT,
            Edit,
            Morton,
            Scratch,
            Game,
            HardwareScratch,
            Code2Scratch,
            Code2d,
            Code3d,
            Esp32Software,
            C_Cpp,
            CGSIDE,
            CGSCODEIDE,
            XJ
        }

        /// <summary>Event codes the IDE reports to the listener registered for them.</summary>
        public enum IDEEvent
        {
            IDELoading = 0,
            IDEReady = 1,
            RunStart = 2,
            RunPass = 3,
            RunFailed = 4,
            RunAbort = 5
        }

        /// <summary>The callbacks of <see cref="RegisterListener"/>, by the slot they were given in.</summary>
        public sealed class Listeners
        {
            public Action OnClickStart;
            public Action<bool> OnComplete;
            public Action<string> OnSubmitCode;
            public Action<Action<int>> OnGetProgress;
            public Action<string, string> OnLogAction;
            public Func<float> GetTime;
            public Action<int, string> OnIDEEventData;
            public Action<int> OnIDEEvent;
            public Action OnLoadProjectStart;
            public Action OnLoadProjectEnd;
            public Action<string, float> OnLoadingProgress;
            public Action Reserved;
        }

        private static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        private static byte[] _project;
        private static bool _running;

        public static int SubjectId { get; private set; } = -1;
        public static int UnitId { get; private set; } = -1;
        public static int ChapterId { get; private set; } = -1;
        public static int ClassId { get; private set; } = -1;
        public static long UserId { get; private set; } = -1;
        public static string ProjectUrl { get; private set; }
        public static string DraftUrl { get; private set; }
        public static string Title { get; private set; }
        public static bool IsBeta { get; private set; }
        public static bool IsPreview { get; private set; }
        public static string Host { get; private set; }
        public static string AssetHost { get; private set; }
        public static string SnapshotUrl { get; private set; }
        public static IDEMode Mode { get; private set; } = IDEMode.DEFAULT;
        public static Listeners Callbacks { get; private set; } = new Listeners();
        public static List<string> Options { get; private set; } = new List<string>();
        public static bool StageFullScreen { get; private set; }
        public static bool KeyboardVisible { get; private set; }
        public static Vector2 KeyboardScreenPosition { get; private set; }
        public static Func<byte[]> XiaoheLocalDefault { get; private set; }
        public static Func<byte[]> XiaobuLocalDefault { get; private set; }

        /// <summary>Flags of a course question's IDE (see <see cref="SetScratchMortonInfo"/>).</summary>
        public static bool NoStart { get; private set; }
        public static bool NoMoreBlock { get; private set; }
        public static bool NoParamEditor { get; private set; }
        public static bool NeedUpload { get; private set; }
        public static bool StaticBoardType { get; private set; }
        public static bool IDEFullScreen { get; private set; }
        public static bool OfficialIDE3 { get; private set; }
        public static bool AutoSubmitScratch3 { get; private set; }
        public static bool ShowReadCode { get; private set; }
        public static bool EnableReadCode { get; private set; }
        private static bool _allowSubmitWithoutModify;

        /// <summary>Times the learner pressed the start (green flag) button.</summary>
        public static int ClickStartCount { get; set; }

        /// <summary>
        /// False while the IDE loads a project (until it has loaded it); true when no load is under
        /// way, as at the start.
        /// </summary>
        public static bool IsIDELoadFinish { get; set; } = true;

        /// <summary>A role (by asset MD5) to add to the stage when free creation opens, or empty.</summary>
        public static string FreeCreationWillAddRoleMD5 { get; set; } = string.Empty;

        /// <summary>How the learner used each kind of block, by opcode.</summary>
        public static Dictionary<string, BlockOperationRecord> BlockOperationRecords { get; } = new Dictionary<string, BlockOperationRecord>();

        /// <summary>True while the teacher edits the project.</summary>
        public static bool IsTeacherMode { get; private set; }

        /// <summary>True while the project runs (between StartScratch and StopScratch).</summary>
        public static bool IsBlockRunning => _running;

        /// <summary>True when the project opens from a saved draft.</summary>
        public static bool HasDraft => !string.IsNullOrEmpty(DraftUrl);

        /// <summary>True when the project changed since it was last saved locally.</summary>
        public static bool Sb3Changed { get; private set; }

        /// <summary>Name of the current mode, e.g. "HardwareScratch".</summary>
        public static string GetIDEMode => Mode.ToString();

        /// <summary>The IDE's data (learner, guide steps, shop), shared with the IDE.</summary>
        public static IDEGUI.Data.DataManager DataManagerInstance()
        {
            return IDEGUI.Data.DataManager.Instance;
        }

        /// <summary>The file the project is kept in between sessions.</summary>
        private static string LocalProjectPath => Path.Combine(UnityEngine.Application.persistentDataPath, "scratch", "local.sb3");

        /// <summary>
        /// Hands the IDE the course, unit and project it opens with (-1 or null: not given), the
        /// learner's profile, and the draft to reopen.
        /// </summary>
        public static void InitializeIDEData(int subjectId, int levelId, int unitId, int chapterId, int projectId, int classId,
            string sb3Url, bool isBeta, string title, string description, string scene, string correctType, long userId,
            int age = -1, string avatar = null, bool isPreview = false, string nickname = null, string draftUrl = null)
        {
            SubjectId = subjectId;
            UnitId = unitId;
            ChapterId = chapterId;
            ClassId = classId;
            ProjectUrl = sb3Url;
            IsBeta = isBeta;
            Title = title;
            UserId = userId;
            IsPreview = isPreview;
            DraftUrl = draftUrl;
            _projectGiven = true;
            IsIDELoadFinish = false;
            ClickStartCount = 0;
            Sb3Changed = false;
            BlockOperationRecords.Clear();
        }

        public static void SetIDEMode(IDEMode mode, bool teacherMode)
        {
            Mode = mode;
            IsTeacherMode = teacherMode;
        }

        public static void SetHost(string host, string assetHost)
        {
            Host = host;
            AssetHost = assetHost;
        }

        /// <summary>
        /// The callbacks the IDE calls, by slot: start pressed, completed, code submitted,
        /// progress asked, action logged, time asked, event with data, event, project load start
        /// and end, loading progress, and one the callers leave empty.
        /// </summary>
        public static void RegisterListener(Action onClickStart, Action<bool> onComplete, Action<string> onSubmitCode,
            Action<Action<int>> onGetProgress, Action<string, string> onLogAction, Func<float> getTime,
            Action<int, string> onIDEEventData = null, Action<int> onIDEEvent = null, Action onLoadProjectStart = null,
            Action onLoadProjectEnd = null, Action<string, float> onLoadingProgress = null, Action reserved = null)
        {
            Callbacks = new Listeners
            {
                OnClickStart = onClickStart,
                OnComplete = onComplete,
                OnSubmitCode = onSubmitCode,
                OnGetProgress = onGetProgress,
                OnLogAction = onLogAction,
                GetTime = getTime,
                OnIDEEventData = onIDEEventData,
                OnIDEEvent = onIDEEvent,
                OnLoadProjectStart = onLoadProjectStart,
                OnLoadProjectEnd = onLoadProjectEnd,
                OnLoadingProgress = onLoadingProgress,
                Reserved = reserved,
            };
        }

        /// <summary>The flags of a course question's IDE.</summary>
        public static void SetScratchMortonInfo(bool noStart, bool noMoreBlock, bool noParamEditor, bool needUpload,
            bool staticBoardType, bool ideFullScreen, bool allowSubmitWithoutModify, bool officialIDE3,
            bool autoSubmitScratch3, bool showReadCode, bool enableReadCode)
        {
            NoStart = noStart;
            NoMoreBlock = noMoreBlock;
            NoParamEditor = noParamEditor;
            NeedUpload = needUpload;
            StaticBoardType = staticBoardType;
            IDEFullScreen = ideFullScreen;
            _allowSubmitWithoutModify = allowSubmitWithoutModify;
            OfficialIDE3 = officialIDE3;
            AutoSubmitScratch3 = autoSubmitScratch3;
            ShowReadCode = showReadCode;
            EnableReadCode = enableReadCode;
        }

        /// <summary>Whether the project may be submitted unchanged.</summary>
        public static bool IsAllowSubmitWithoutModify()
        {
            return _allowSubmitWithoutModify;
        }

        /// <summary>The blocks the editor offers (a white list of block names).</summary>
        public static void SetOptions(List<string> options)
        {
            Options = options == null ? new List<string>() : new List<string>(options);
        }

        public static void SetStageFullScreen(bool fullScreen)
        {
            StageFullScreen = fullScreen;
        }

        /// <summary>Where the project's snapshot is uploaded.</summary>
        public static void SetSnapshotUrl(string url)
        {
            SnapshotUrl = url;
        }

        public static void SetIDEKeyboadVisible(bool visible)
        {
            KeyboardVisible = visible;
        }

        /// <summary>Where the IDE's keyboard opens, in screen coordinates (y up).</summary>
        public static void SetIDEKeyboadScreenPosition(Vector2 position)
        {
            KeyboardScreenPosition = position;
        }

        /// <summary>The default project of the first helper character, given as a getter.</summary>
        public static void RegisterXiaohelocalDefault(Func<byte[]> getZipData)
        {
            XiaoheLocalDefault = getZipData;
        }

        /// <summary>The default project of the second helper character, given as a getter.</summary>
        public static void RegisterXiaobuLocalDefault(Func<byte[]> getZipData)
        {
            XiaobuLocalDefault = getZipData;
        }

        /// <summary>Starts the project as the start button does.</summary>
        public static void StartScratch(bool fromButton)
        {
            _running = true;
            if (fromButton)
            {
                ClickStartCount++;
            }
            Callbacks.OnClickStart?.Invoke();
        }

        public static void StopScratch()
        {
            _running = false;
        }

        /// <summary>The guide for parents pressed start: counted as a start.</summary>
        public static void ParentGuideClickStartButton()
        {
            StartScratch(true);
        }

        /// <summary>Reloads the IDE page; the project is opened again from its URL.</summary>
        public static void IDEReload(bool keepProject = true)
        {
            _running = false;
            IsIDELoadFinish = false;
            if (!keepProject)
            {
                _project = null;
            }
        }

        /// <summary>Whether the learner changed the project since it was opened or last saved locally.</summary>
        public static async FSTask<bool> IsBlocksChanged()
        {
            return Sb3Changed;
        }

        /// <summary>The errors of the last run, as text (empty when none).</summary>
        public static string GetErrorList()
        {
            return string.Empty;
        }

        /// <summary>Ids of the paid characters in the project, comma separated (empty when none).</summary>
        public static string GetPaidCharacterIds()
        {
            return string.Empty;
        }

        /// <summary>The value of a project variable, or null when it is not set.</summary>
        public static string GetVariableValue(string name)
        {
            return name != null && Variables.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>A project variable as a number (0 when it is not set or not a number).</summary>
        public static int GetVariableValueInt(string name)
        {
            var value = GetVariableValue(name);
            if (int.TryParse(value, out int i))
            {
                return i;
            }
            return double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d) ? (int)d : 0;
        }

        /// <summary>Sets a project variable; false for a variable without a name.</summary>
        public static bool SetVarialbleValue(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            Variables[name] = value;
            return true;
        }

        /// <summary>The run mode of the connected board (as HardwareManager reports it).</summary>
        public static int GetHardwareRunMode()
        {
            return HardwareManager.Instance.GetRunMode();
        }

        /// <summary>The board the IDE shows as its stage background: the connected board, or empty.</summary>
        public static string GetControlBoardBackground()
        {
            return HardwareManager.Instance.BoardName ?? string.Empty;
        }

        /// <summary>The project's bytes (sb3), or null when no project is held.</summary>
        public static async FSTask<byte[]> GetSb3Data()
        {
            return _project;
        }

        /// <summary>The project's bytes at once, or null.</summary>
        public static byte[] GetSb3Json()
        {
            return _project;
        }

        /// <summary>The project's snapshot (a zip with its stage picture); null: the IDE draws none here.</summary>
        public static async FSTask<byte[]> GetSnapshotZipData()
        {
            return null;
        }

        /// <summary>The project as Python code; empty: there are no blocks to translate here.</summary>
        public static async FSTask<string> GetPyData()
        {
            return string.Empty;
        }

        /// <summary>The MicroPython code for a board of the project; empty: there are no blocks here.</summary>
        public static string GetHardwarePythonData()
        {
            return string.Empty;
        }

        /// <summary>Keeps the project in the local file, so it survives leaving the IDE.</summary>
        public static void SaveSb3ToLocal()
        {
            if (_project == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(LocalProjectPath));
            File.WriteAllBytes(LocalProjectPath, _project);
            Sb3Changed = false;
        }

        /// <summary>
        /// Takes the project from the local file. With doubleCheck an empty file is not taken.
        /// </summary>
        public static void LoadSb3FromLocal(bool doubleCheck = true)
        {
            if (!File.Exists(LocalProjectPath))
            {
                return;
            }
            byte[] data = File.ReadAllBytes(LocalProjectPath);
            if (doubleCheck && data.Length == 0)
            {
                return;
            }
            _project = data;
            Sb3Changed = false;
        }
    }
}
