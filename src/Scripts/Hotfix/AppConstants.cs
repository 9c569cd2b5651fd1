using System;
using Scripts.Application.Models;

namespace Scripts.Hotfix
{
    /// <summary>Names and ids that the app's pages share.</summary>
    public static class AppConstants
    {
        /// <summary>Page variable that receives the verification ticket.</summary>
        public const string YDVerifyCodeVarName = "ticket";

        /// <summary>Page variable that receives the verification random string.</summary>
        public const string YDVerifyRandstrVarName = "randstr";

        /// <summary>Page variable that receives the verification state (e.g. "-3": no network).</summary>
        public const string YDVerifyIdVarName = "ProObjt";

        /// <summary>Page variable telling whether the verification has been set up once.</summary>
        public const string YDVerifyFirstInitVarName = "FirstInit";

        /// <summary>The captcha app id of the verification page (the first configured one).</summary>
        public static string YDVerifyID
        {
            get
            {
                var ids = GlobalSettings.CaptchaAppIds;
                return ids != null && ids.Length > 0 ? ids[0] : string.Empty;
            }
        }
    }
}
