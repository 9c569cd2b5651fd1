namespace Scripts.Hotfix
{
    /// <summary>Helpers of the new C++ IDE.</summary>
    public static class CppNewUtils
    {
        /// <summary>Reports a line of the C++ IDE's state to the online log.</summary>
        public static void LogReport(string message)
        {
            IL2Log.LogOnline(message, "CppNew");
        }
    }
}
