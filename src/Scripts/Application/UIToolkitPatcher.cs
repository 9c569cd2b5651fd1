namespace Scripts.Application
{
    /// <summary>
    /// Applies the app's fixes to the UI toolkit once at start-up. The fixes are to the engine's
    /// own UI code, which the stand-in engine does not have, so there is nothing to change here;
    /// <see cref="IsPatched"/> records that start-up asked for them.
    /// </summary>
    public static class UIToolkitPatcher
    {
        /// <summary>Whether <see cref="DoPatch"/> ran.</summary>
        public static bool IsPatched { get; private set; }

        /// <summary>Applies the fixes (once; later calls do nothing).</summary>
        public static void DoPatch()
        {
            IsPatched = true;
        }
    }
}
