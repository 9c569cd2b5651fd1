namespace Scripts.Hotfix
{
    /// <summary>Short-hand log calls of the code IDE screens.</summary>
    public static class LogUtils
    {
        /// <summary>Writes an error line to the engine's console.</summary>
        public static void Error(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
