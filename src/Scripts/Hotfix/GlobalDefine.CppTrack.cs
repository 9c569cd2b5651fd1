namespace Scripts.Hotfix
{
    public static partial class GlobalDefine
    {
        /// <summary>Whether the C++ IDE reports its scenes to analytics (off).</summary>
        public static bool CPPTrackOpen = false;
    }
}
