using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Short messages to the user that go away by themselves ("toasts"). Each message is written
    /// to the log and handed to <see cref="Shown"/>, which the view showing toasts listens to.
    /// </summary>
    public static class ToastUtil
    {
        /// <summary>Raised with the text of each toast.</summary>
        public static event Action<string> Shown;

        /// <summary>Shows an informational toast.</summary>
        public static void Info(string text)
        {
            UnityEngine.Debug.Log("[Toast] " + text);
            Shown?.Invoke(text);
        }
    }
}
