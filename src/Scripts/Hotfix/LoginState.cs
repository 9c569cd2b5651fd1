using System;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The login state of the app: where to go back to when a login step fails.
    /// </summary>
    public class LoginState
    {
        private static LoginState _instance;

        /// <summary>The one login state of the app.</summary>
        public static LoginState Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LoginState();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Goes to the login view, the universal one when the app runs universal (as Entry does
        /// at start).
        /// </summary>
        public void ShowLoginScene()
        {
            string loginView = GlobalDefine.UseUniversal ? "Login.Universal" : "Login.Common";
            VeryFacade.Instance.NavigateView(loginView);
        }
    }
}
