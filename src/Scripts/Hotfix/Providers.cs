using System;

namespace Scripts.Hotfix
{
    /// <summary>The keys that the app keeps for the user through <see cref="KeysProvider.KeyProvider"/>.</summary>
    public static class Providers
    {
        /// <summary>Names of the kept keys.</summary>
        public enum Key
        {
            /// <summary>The unit (demo course) the user is on.</summary>
            CURRENT_UNIT,
        }
    }
}
