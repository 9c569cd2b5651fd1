using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>Helpers shared by the code IDE controllers.</summary>
    public static class CodeViewControllerUtil
    {
        public const string EVT_SET_PLAYER_ERROR_MSG = "EVT_SET_PLAYER_ERROR_MSG";

        /// <summary>Shows an error in the player's terminal (through a notification to the terminal).</summary>
        public static void SetPlayerErrorMsg(object controller, string message, List<CodeCommonPiece> pieces)
        {
            VeryFacade.Instance.SendNotification(EVT_SET_PLAYER_ERROR_MSG, new object[] { message, pieces }, controller?.GetType().Name);
        }
    }
}
