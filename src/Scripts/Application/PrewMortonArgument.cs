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

            /// <summary>Id of the object (the course package it is stored under).</summary>
            public int objectId;

            /// <summary>Where the object's zipped package is downloaded from.</summary>
            public string zipUrl;
        }

        public Data data = new Data();
    }
}
