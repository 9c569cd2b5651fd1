using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the hardware Python IDE is opened with: the course place (ids as the course gives
    /// them, read back as numbers where reports need them), the project and draft, the board the
    /// code is meant for, and the editor options. The question template fills it from the course
    /// config.
    /// </summary>
    public class PythonCourseStartInfo
    {
        public string currentId;
        public string courseId;
        public string chapterId;
        public string moduleId;
        public string lessonId;
        public string sceneId;
        public string unitId;
        public string courseName;

        /// <summary>When the lesson was loaded, in milliseconds since the Unix epoch.</summary>
        public long lessonLoadTime;

        /// <summary>The project package to open; when empty the IDE falls back to the reward's or its default one.</summary>
        public string pythonIdeName;
        public string pythonIdeProject;
        public long pythonProjectTid;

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
        public bool openFileVisible = true;
        public bool saveFileVisible = true;
        /// <summary>Whether the project's files show as tabs (the file directory is visible).</summary>
        public bool directoryVisible = true;
        /// <summary>Whether Chinese punctuation in the code is turned into ASCII marks.</summary>
        public bool autoTranslatePunctuation;
        public bool inputCursorEnableInDraft;
        public bool bulkDeleteEnabled;
        public bool defaultMobileComment;
        public bool enableMobileComment;
        public List<CodeCommonTemplate> CodeTemplates = new List<CodeCommonTemplate>();

        public override string ToString()
        {
            return $"courseId={courseId} chapterId={chapterId} moduleId={moduleId} lessonId={lessonId} sceneId={sceneId} unitId={unitId} "
                + $"courseName={courseName} pythonIdeName={pythonIdeName} pythonIdeProject={pythonIdeProject} pythonProjectTid={pythonProjectTid} "
                + $"projectUrl={projectUrl} sb3Url={sb3Url} draftUrl={draftUrl} isFreeCreation={isFreeCreation} isLocal={isLocal} "
                + $"isHomework={isHomework} isEditHomework={isEditHomework} matchBoard={matchBoard} minVersion={minVersion} "
                + $"pythonIdeMode={pythonIdeMode} codeRunMode={codeRunMode}";
        }
    }
}
