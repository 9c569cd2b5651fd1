namespace Scripts.Hotfix
{
    /// <summary>
    /// Makes the code holders of block programs.
    /// </summary>
    public static class BlockFactory
    {
        /// <summary>A new, empty program.</summary>
        public static object CreateInstance()
        {
            return new CodeData();
        }
    }
}
