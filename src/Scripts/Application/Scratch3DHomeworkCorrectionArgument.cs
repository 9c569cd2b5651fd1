using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of a teacher correcting a 3D creation homework: where the homework's
    /// project is.
    /// </summary>
    public class Scratch3DHomeworkCorrectionArgument : LaunchArgument
    {
        public class Data
        {
            /// <summary>Address of the homework's solution file.</summary>
            public string homeworkUrl = string.Empty;
        }

        public Data data = new Data();
    }
}
