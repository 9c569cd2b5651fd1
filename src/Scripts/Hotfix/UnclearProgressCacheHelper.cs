using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Writes the user's kept progress values (see <see cref="KeysProvider.KeyProvider"/>) to disk.</summary>
    public static class UnclearProgressCacheHelper
    {
        /// <summary>Saves the changed values for the user now.</summary>
        public static void SaveModificationToUser()
        {
            PlayerPrefs.Save();
        }
    }
}
