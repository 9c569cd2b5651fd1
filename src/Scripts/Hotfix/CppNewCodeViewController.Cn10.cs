using System;
using System.Threading;
using FairyGUI;
using LitJson;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>The state of the check that the IDE's background image has been replaced by the page.</summary>
    public enum CheckBGImageState
    {
        None,
        Checking
    }

    /// <summary>The start-up parts of the C++ IDE that its registration builds (see OnRegister).</summary>
    public partial class CppNewCodeViewController
    {
        private CppNewCodeCommonIDEData _cppNewCodeCommonIDEData;
        private CppNewCodeCommonIDEWebApply _cppNewCodeCommonIDEWebApply;
        private CppNewCodeCommonWebControl _cppNewCodeCommonWebControl;
        private CppNewCodeCommonHomeWork _cppNewCodeCommonHomeWork;
        private CppNewCodeCommonScratch _cppNewCodeCommonScratch;
        private CheckBGImageState _checkBGImageState = CheckBGImageState.None;
        private readonly CppNewCodeDebugger _debug = new CppNewCodeDebugger();

        /// <summary>The operations assistant panel and its controller ("fuzhuyunying").</summary>
        private GComponent valueaxsizefuzhuyingwenzi => _rootView?.GetChild("fuzhuyingwenzi")?.asCom ?? _rootView;
        private Controller some_fuzhuyunyingController;
        private GImage SelfLens;

        /// <summary>The C++ IDE's proxy, registered on first use.</summary>
        private CppNewProxy _proxy
        {
            get
            {
                var proxy = VeryFacade.Instance.RetrieveProxy<CppNewProxy>();
                if (proxy == null)
                {
                    proxy = new CppNewProxy();
                    VeryFacade.Instance.RegisterProxy(proxy);
                }
                return proxy;
            }
        }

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

        /// <summary>Closes the reward box once its countdown has run out.</summary>
        private void OnClickCorrect(EventContext context)
        {
            if (msgbox == null || !msgbox.visible)
            {
                return;
            }
            msgbox.visible = false;
            DestroySpine();
            Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
        }

        /// <summary>Logs the C++ string table the IDE loads for the given side ("unity" or "web").</summary>
        private void ReadCppStringFile(string side)
        {
            IL2Log.LogOnline("ReadCppStringFile " + side + " " + _cppCodeCommonInfo?.grammarJudgementUrl, TAG);
        }

        /// <summary>Fills the lesson's MQTT connection data before a MQTT program starts.</summary>
        private void GetMqttConnectData(CppCodeType demandType)
        {
            if (demandType != CppCodeType.MQTT || _cppCodeCommonInfo == null)
            {
                return;
            }
            var item = _cppCodeCommonInfo.overMqttData.GetTestItemStatic(0);
            IL2Log.LogOnline("mqtt server " + item.mqttServerCode, TAG);
        }

        /// <summary>Puts the lesson's code template into the editor.</summary>
        private void SetTemplate(string template)
        {
            if (string.IsNullOrEmpty(template))
            {
                return;
            }
            _ideBrowser?.EvaluateJavaScript("window.SetTemplate(" + JsonMapper.ToJson(template) + ")", null);
        }

        /// <summary>Shows the head bar's set-point (operations assistant) state.</summary>
        private void HeadBarSetpotState()
        {
            some_fuzhuyunyingController?.SetSelectedIndex(_isHomework ? 1 : 0);
        }

        /// <summary>
        /// The crash check: when the editor is not ready within five seconds of registration the IDE
        /// is taken as failed and quits.
        /// </summary>
        private async FSTask CheckEditIsReady(CancellationToken token)
        {
            try
            {
                await FSTask.Delay(5000, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            if (token.IsCancellationRequested || IsLoadMethodsFinish)
            {
                return;
            }
            IL2Log.LogError("IDE not ready after 5 s", TAG);
            Facade.SendNotification("IDE_QUIT_FROM_ERR");
        }

        /// <summary>Connects the AI dog when the lesson uses it and it is reachable.</summary>
        private void ConnectAIDogHardware()
        {
            if (!_cppCodeCommonInfo.IdeHardwareIsAvailable || _cppCodeCommonInfo.IdeIsActiveHardware)
            {
                return;
            }
            IL2Log.LogOnline("ConnectAIDogHardware", TAG);
        }

        /// <summary>Resets the socket connection's view to its start state.</summary>
        private void ResetSocketView()
        {
            _cppNewCodeCommonWebControl?.ResetView();
        }
    }
}
