using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>One question's part of a profile: extra habits by name (e.g. "haveTooltip").</summary>
    public class ProfileQuestion
    {
        public Dictionary<string, HabitValue> extendsHabits = new Dictionary<string, HabitValue>();
    }
}
