using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of a single object previewed from the editor: a question, a painting
    /// editor or a lesson video.
    /// </summary>
    public class PrewMortonArgument : LaunchArgument
    {
        /// <summary>Kind of object previewed; data.objectType holds its name.</summary>
        public enum ObjectType
        {
            Question,
            PaintingEditor,
            lesson_video
        }

        public class Data
        {
            /// <summary>Name of an <see cref="ObjectType"/>.</summary>
            public string objectType = string.Empty;
        }

        public Data data = new Data();
    }
}
