using System;
using System.Threading;
using FairyGUI;
using LitJson;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{

    /// <summary>The AI dog's function errors and the reward box of a correct answer.</summary>
    public partial class CppNewCodeViewController
    {

        /// <summary>Whether a JS error is one of the AI dog's function errors (its type names the dog).</summary>
        private bool IsAIDogFuncError(string errorType, string jsonData)
        {
            if (string.IsNullOrEmpty(errorType))
            {
                return false;
            }
            return errorType.StartsWith("AIDog", StringComparison.OrdinalIgnoreCase)
                   || errorType.IndexOf("Dog_Func", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>Closes the reward box once its countdown has run out and finishes the question as a pass.</summary>
        private void OnClickCorrect(EventContext context)
        {
            if (msgbox == null || !msgbox.visible)
            {
                return;
            }
            msgbox.visible = false;
            DestroySpine();
            Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
            FinishQuestion(FinishType.FinishType_Pass);
        }
    }
}
