using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A popup opened through <see cref="UI"/>: shown with a fade, hidden with one or at once.
    /// </summary>
    public class UIEntityPopup
    {
        /// <summary>The layer it is shown on.</summary>
        public UILayer Layer { get; set; }

        /// <summary>How long the fade in lasts, in milliseconds.</summary>
        public int FadeShowDuration { get; set; } = 300;

        /// <summary>Whether the popup is hidden.</summary>
        public bool isHidden { get; private set; } = true;

        /// <summary>Shows the popup with its fade.</summary>
        public async FSTask PlayDisplayAsync()
        {
            isHidden = false;
            await FSSchedulers.Awaitable.DelayFrame(FadeShowDuration / 1000f);
        }

        /// <summary>Hides the popup with its fade and closes it.</summary>
        public async FSTask PlayHideAsync()
        {
            await FSSchedulers.Awaitable.DelayFrame(FadeShowDuration / 1000f);
            HidePopup();
        }

        /// <summary>Hides the popup at once and closes it.</summary>
        public void HidePopup()
        {
            isHidden = true;
            UIEntity.Remove(this);
        }
    }
}
