namespace Scripts.Hotfix
{
    /// <summary>What the app was last launched for (course and unit).</summary>
    public static class LoginInfoManager
    {
        public static LaunchInfo LastLaunchInfo = new LaunchInfo();
    }

    /// <summary>A launch of the app.</summary>
    public class LaunchInfo
    {
        public LaunchTarget Launch = new LaunchTarget();
    }

    /// <summary>The course and unit a launch opens.</summary>
    public class LaunchTarget
    {
        public int CourseId;
        public int UnitId;
    }
}
