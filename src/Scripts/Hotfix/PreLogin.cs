using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Moves the login state that an older edition of the app left on this device into the
    /// current app's prefs, once, on a device with no saved login (AppProxy.TransferData). The
    /// base class serves platforms where no older edition existed: it finds nothing to move.
    /// </summary>
    public class PreLogin
    {
        /// <summary>The prefs key of the saved user id (the token's is AppProxy.TokenKey).</summary>
        protected const string UserIdKey = "USERID";

        /// <summary>
        /// Copies the older edition's token and user id into the current prefs when both are
        /// found; returns whether anything was moved.
        /// </summary>
        public bool MergeLoginData()
        {
            string token;
            string userId;
            if (!TryReadOldLogin(out token, out userId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(userId))
            {
                Debug.Log("PreLogin: no login of an older app to move on " + GetType().Name);
                return false;
            }
            PlayerPrefs.SetString(AppProxy.TokenKey, token);
            PlayerPrefs.SetString(UserIdKey, userId);
            PlayerPrefs.Save();
            return true;
        }

        /// <summary>
        /// Reads the older edition's saved login from where this platform keeps it. The base
        /// platform has none.
        /// </summary>
        protected virtual bool TryReadOldLogin(out string token, out string userId)
        {
            token = null;
            userId = null;
            return false;
        }
    }
}
