using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The learning events of a unit counted by kind, as the class analytics give them (older form).</summary>
    public class ClassAnalyticsLearningEventCountList : List<ClassAnalyticsLearningEventCount>
    {
    }
}
