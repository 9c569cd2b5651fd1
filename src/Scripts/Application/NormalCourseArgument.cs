using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of an ordinary start (no special launch mode): a lesson's package is
    /// checked and downloaded before the lesson starts, as for a lesson opened from the home page.
    /// </summary>
    public class NormalCourseArgument : LaunchArgument
    {
    }
}
