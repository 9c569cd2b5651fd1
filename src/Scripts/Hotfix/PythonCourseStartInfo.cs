using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the Python code screen opens with: the question's project and settings, or free
    /// creation, homework and board details. The question template fills it from the question's
    /// config and hands it to the screen as its first argument.
    /// </summary>
    public class PythonCourseStartInfo
    {
        /// <summary>Free creation (no question config).</summary>
        public bool isFreeCreation;

        /// <summary>The question is a homework.</summary>
        public bool isHomework;

        /// <summary>A submitted homework is opened again for editing.</summary>
        public bool isEditHomework;

        public string courseName;

        /// <summary>The question's starting project.</summary>
        public string projectUrl;

        /// <summary>The question's block (Scratch) project, if any.</summary>
        public string sb3Url;

        /// <summary>The pupil's saved draft, if any.</summary>
        public string draftUrl;

        public bool inputCursorEnableInDraft;
        public bool bulkDeleteEnabled;
        public bool defaultMobileComment;
        public bool enableMobileComment;

        /// <summary>The code templates offered by the quick input.</summary>
        public List<CodeCommonTemplate> CodeTemplates;

        public PythonIDEMode pythonIdeMode;
        public PythonCodeRunMode codeRunMode;

        /// <summary>The hardware board the code is for, and its least firmware version.</summary>
        public string matchBoard;
        public string minVersion;

        /// <summary>A project opened in the Python IDE by name and URL.</summary>
        public string pythonIdeName;
        public string pythonIdeProject;
        public int pythonProjectTid;

        /// <summary>A free-creation project that comes from the app's own hardware configs.</summary>
        public bool isLocal;

        /// <summary>The cover picture of the free-creation project.</summary>
        public string freeCreationCover;

        /// <summary>Whether the export and import buttons are shown.</summary>
        public bool saveFileVisible;
        public bool openFileVisible;

        // Where the question sits, as text, for the learning reports.
        public string currentId;
        public string courseId;
        public string chapterId;
        public string moduleId;
        public string lessonId;
        public string sceneId;
        public string unitId;

        /// <summary>How long the lesson took to load, in milliseconds.</summary>
        public long lessonLoadTime;

        public override string ToString()
        {
            return $"PythonCourseStartInfo(course={courseName}, freeCreation={isFreeCreation}, homework={isHomework}, editHomework={isEditHomework}, " +
                $"project={projectUrl}, sb3={sb3Url}, draft={draftUrl}, ideMode={pythonIdeMode}, runMode={codeRunMode}, board={matchBoard} {minVersion})";
        }
    }
}
