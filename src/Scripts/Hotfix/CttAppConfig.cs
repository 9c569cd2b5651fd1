namespace Scripts.Hotfix
{
    /// <summary>
    /// Which app variant this build is. The code names two variants of the course player; this
    /// assembly's course player is the Morton3D one (Dravilix.Morton3D.*), so IsMorton answers true.
    /// </summary>
    public static class CttAppConfig
    {
        /// <summary>Whether this build is the Morton variant of the app.</summary>
        public static bool IsMorton()
        {
            return true;
        }
    }
}
