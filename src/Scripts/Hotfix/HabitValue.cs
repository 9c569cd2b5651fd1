namespace Scripts.Hotfix
{
    /// <summary>A value of a profile habit.</summary>
    public class HabitValue
    {
        public object value;

        /// <summary>The value as text; empty for none.</summary>
        public string ToStr()
        {
            return value?.ToString() ?? string.Empty;
        }
    }
}
