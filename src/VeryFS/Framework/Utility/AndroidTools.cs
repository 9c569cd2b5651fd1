using UnityEngine;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Other apps on an Android device: whether one is installed, opening it or its store page,
    /// and closing this app. On any other platform there are no Android apps: nothing is
    /// installed and the calls only log.
    /// </summary>
    public static class AndroidTools
    {
        /// <summary>Whether the app with package name <paramref name="packageName"/> is installed.</summary>
        public static bool IsAppInstalled(string packageName)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return false;
            }
            using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject manager = activity.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject intent = manager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName))
            {
                return intent != null;
            }
        }

        /// <summary>Starts the app <paramref name="packageName"/>.</summary>
        public static void OpenApp(string packageName)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                Debug.Log("[AndroidTools] no Android apps here: " + packageName);
                return;
            }
            using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject manager = activity.Call<AndroidJavaObject>("getPackageManager"))
            using (AndroidJavaObject intent = manager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName))
            {
                if (intent != null)
                {
                    activity.Call("startActivity", intent);
                }
            }
        }

        /// <summary>Opens the store page of the app <paramref name="packageName"/>.</summary>
        public static void OpenMarket(string packageName)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                Debug.Log("[AndroidTools] no Android store here: " + packageName);
                return;
            }
            Application.OpenURL("market://details?id=" + packageName);
        }

        /// <summary>Closes this app.</summary>
        public static void CloseSelf()
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                return;
            }
            Application.Quit();
        }
    }
}
