namespace VeryFS.Framework.App
{
    /// <summary>The launch modes; <see cref="LaunchArgument.type"/> holds one as a number.</summary>
    public enum LaunchType
    {
        /// <summary>An ordinary start.</summary>
        None = 0,
        /// <summary>A course opened directly, e.g. from a teacher's preview link.</summary>
        PrepareCourse = 1,
        /// <summary>A Scratch 3 project opened for preview.</summary>
        PreviewSB3 = 2,
        /// <summary>A single course object previewed from the editor.</summary>
        PrewMorton = 3,
        /// <summary>A 3D creation homework opened for correction.</summary>
        Scratch3DHomeworkCorrection = 4,
    }
}
