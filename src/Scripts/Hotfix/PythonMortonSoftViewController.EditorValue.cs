/*
 * Pushes code text into an embedded browser-based editor by calling JavaScript functions with
 * Base64-encoded arguments, and shows a low-battery popup that can open a battery guide.
 * SetEditorValue may first send the server's default code as the original value, then sends the
 * editor value, each time polling a callback flag every 200 ms for about 5 seconds.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using System;
using System.Net.Http;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using static Base64Decoder;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController,ICodeIdeViewController
    {

        public async FSTask SetEditorValue(string str)
        {
            if (_ideBrowser == null)
                return;
            if (string.IsNullOrEmpty(str))
                str = ("");
            var txt = str;
            // Base64 output contains no quotes or line breaks, so the code can be placed inside
            // the quoted JavaScript argument built below.
            str = Base64Decoder.Base64Encode(str);
            bool finish = false;
            int cout = 0;
            float delay = 0;
            string str1 = "SetMobileEditorValue";
            if (_pythonComminInfo.inputCursorEnableInDraft && !hasSetCursorDefault && !string.IsNullOrEmpty(defaultCodeFromServer))
            {
                string str2 = Base64Decoder.Base64Encode(defaultCodeFromServer);
                _ideBrowser?.EvaluateJavaScript(("SetOriginalValue(\"" + str2) + "\")", str3 => {
                    finish = true;
                },true);
                // Gives up after about 25 checks (delay reaching 5) even if the script never
                // called back.
                while(finish == false && delay < 5)
                {
                    await FSTask.Delay(200);
                    delay += 0.2f;
                }
                // Resetting the flag makes the next wait depend on the second call's callback.
                // Clearing defaultCodeFromServer stops this branch from running again for the same
                // default code.
                finish = false;
                defaultCodeFromServer = null;
            }
            try
            {
                // Only the script callback clears isSetCoding, so it stays true if the wait times
                // out.
                isSetCoding = true;
                _ideBrowser?.EvaluateJavaScript(str1 + "(\"" + str + "\")", (data) => {
                    finish = true;
                    isSetCoding = false;
                },true);
                delay = 0;
                cout++;
                while (finish == false && delay < 5)
                {
                    await FSTask.Delay(200);
                    delay += 0.2f;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }

        public async FSTask CheckAndShowLowPowerTips()
        {
            var index = await Facade.ShowWindowAsync("PopupHardwareMsgBox.Hardware", new object[] { "低电量提示", "当前主控板电量不足，下载后可能无法运行代码的完整效果，请及时充电", "知道了", "充电说明" }, true);
            // Index 1 opens the battery guide for the current control board type. That window is
            // not awaited.
            if (index == 1)
            {
                Facade.ShowWindowAsync("PopupBatteryGuide.Hardware", new object[] { Singleton<HardwareManager>.Instance.GetBatteryVideo(_pythonComminInfo.controlBoardType) }, true);
            }
        }
    }
}
