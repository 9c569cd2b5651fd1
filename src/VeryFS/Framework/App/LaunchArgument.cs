namespace VeryFS.Framework.App
{
    /// <summary>
    /// What a special launch asks the app to do instead of its ordinary start (see
    /// <see cref="AppModule.LaunchArgument"/>): each mode is a subclass holding that mode's data,
    /// and <see cref="type"/> is its <see cref="LaunchType"/> as a number.
    /// </summary>
    public class LaunchArgument
    {
        /// <summary>The launch mode, the number of a <see cref="LaunchType"/>.</summary>
        public int type;
    }
}
