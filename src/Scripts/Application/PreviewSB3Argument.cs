using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of a Scratch 3 project opened for preview: either a question of a course
    /// on the server (arrangementId and questionId, on the server of apienv) or only a local
    /// project (url) in an editor mode.
    /// </summary>
    public class PreviewSB3Argument : LaunchArgument
    {
        /// <summary>The project file's path or address.</summary>
        public string url;
        /// <summary>Course (arrangement) id; 0 for a project without a course.</summary>
        public int arrangementId;
        /// <summary>The question of the course to open.</summary>
        public int questionId;
        /// <summary>The server environment whose address to use, e.g. "test" (empty: the first).</summary>
        public string apienv = string.Empty;
        /// <summary>Editor mode without a course: 1 pure SB3, 2 Python robot, otherwise hardware.</summary>
        public int mode;
    }
}
