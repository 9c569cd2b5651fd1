using VeryFS.Framework.App;

namespace Scripts.Application
{
    /// <summary>
    /// Launch argument of a course started by a launcher as a normal lesson (not a preview): the
    /// lesson's package is checked and downloaded before it starts, as for a lesson opened from
    /// the home page.
    /// </summary>
    public class NormalCourseArgument : LaunchArgument
    {
    }
}
