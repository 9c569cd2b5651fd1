using System;

namespace Scripts.Hotfix
{
    /// <summary>Members of AppProxy that its pieces 6 and 7 use.</summary>
    public partial class AppProxy
    {
        /// <summary>PlayerPrefs key of the area code of the last verify-code login (LoginMediator reads it).</summary>
        public const string LOGINEDARECODEKEY = "LOGINEDARECODEKEY";

        /// <summary>Notification sent with the verification page's result (PopupVerfyViewMediator listens).</summary>
        public const string WEBCALLBACK = "WEBCALLBACK";

        /// <summary>The platform bridge, made on first use by <see cref="PlatformBridge"/>.</summary>
        private Platforms.PlatformBridge platformBridge;

        /// <summary>The context that routes the verification page's answers to this proxy.</summary>
        private VerifyWebContext Context
        {
            get { return VerifyWebContext.Instance; }
        }
    }
}
