using System;
using ZenFulcrum.EmbeddedBrowser;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for the human-verification (captcha) web page shown at login.</summary>
    public static class VerifyHelper
    {
        /// <summary>
        /// The address of the verification page of <paramref name="packagePath"/> (its local
        /// index.html), with the captcha app id as the "captchaId" query value.
        /// </summary>
        public static string ModifyVerifyUrl(string packagePath, string captchaAppId)
        {
            string root = UnityEngine.Application.streamingAssetsPath + "/" + packagePath + "/index.html";
            return "file://" + root + "?captchaId=" + Uri.EscapeDataString(captchaAppId ?? string.Empty);
        }

        /// <summary>
        /// Starts the verification in the page, as the verify popup does: calls the page's
        /// "InitCode" function with the captcha app id.
        /// </summary>
        public static void CallVerifyWebStartFunc(Browser browser)
        {
            if (browser == null)
            {
                return;
            }

            browser.CallFunction("InitCode", null, AppConstants.YDVerifyID);
        }
    }
}
