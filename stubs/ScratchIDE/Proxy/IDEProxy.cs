// Stand-in for the block IDE's ScratchIDE.Proxy.IDEProxy (the block IDE is not here): the switch
// board between the app and the Scratch IDE page. The app sets flags and hands in callbacks; the
// IDE page (absent here) would read them. Flags keep what is set; callbacks are kept for callers.
using System;
using System.Collections.Generic;

namespace ScratchIDE.Proxy
{
    /// <summary>
    /// Flags and callbacks shared between the app and the Scratch IDE page. Nothing here runs
    /// Scratch: StartScratch/StopScratch are whatever the page (or a test) hands in.
    /// </summary>
    public static class IDEProxy
    {
        // Flags the app sets and reads.
        public static bool IsConnectMicphone;
        public static bool IsConnectVideoActive;
        public static bool isOfficialIDE3;
        public static bool autoSubmitScratch3;
        public static bool IsAutoRun;
        public static bool RecognizingIntent;
        public static bool CameraIntentOpen;
        public static bool NoStart;
        public static bool IsTeacherMode;
        public static bool IsPreviewMode;
        public static bool IsHardwareMode;
        public static bool IsInWhiteList;
        public static bool HasShownExp;
        public static bool ForceFullScreen;
        public static bool CompressTextureBeforeCourse;

        /// <summary>Which Scratch runtime the page loads.</summary>
        public static ScratchIDEMode Mode = ScratchIDEMode.PureSB3Mode;

        /// <summary>What the robot-dog blocks talk to.</summary>
        public static IAIDogInterface AiDog;

        /// <summary>What the gesture blocks talk to.</summary>
        public static IAiGestureInterface AiGesture;

        /// <summary>Block drop-down entries fed by the server, by parameter name.</summary>
        public static readonly Dictionary<string, List<OnlineDropdownOption>> OnlineDropdownOptions = new Dictionary<string, List<OnlineDropdownOption>>();

        /// <summary>The code of the IDE's current project, as CheckCode sees it.</summary>
        public static string CurrentCode = string.Empty;

        // What the page asks the app (the app hands these in).
        public static Func<bool> NeedFaceInput;
        public static Func<bool> NeedMicrophone;
        public static Func<bool> NeedCamera;
        public static Func<bool> CouldPhoneRun;
        public static Func<bool> IsKeyBoardShown;
        public static Func<bool> IsBlockRunningProxy;
        public static Func<bool> HasShownFaceAgreement;
        public static Func<string> HardwareBoardName;
        public static Func<string, string> GetVariableValue;
        public static Func<string, string, bool> SetVarialbleValue;
        public static Func<List<IHardwareOnlineInfo>> GetHardwareOnlineInfo;

        /// <summary>Gives the canvas texture the hand-gesture preview draws key points on.</summary>
        public static Func<UnityEngine.Texture2D> GetKeypointsDrawableTextureProxy;

        // What the page tells the app.
        public static Action<string, string> FireEvent;
        public static Action OnBtnMoreModuleClick;
        public static Action OnConnectVideoEnter;
        public static Action OnConnectVideoLeave;
        public static Action<string> AddModuleProxy;
        public static Action<string> OnLanguageChange;
        public static Action Redo;
        public static Action StartHandGestureRecognition;
        public static Action StopHandGestureRecognition;
        public static Action<bool> SetShownFaceArgeement;
        public static Action<bool, bool> TrackHardwareCheckOnlineResultEvent;
        public static Action<Action> UpdateHardwareOnlineInfo;
        public static Action<int, string, Action<int>> UpdateHardwareDownloadStatus;
        public static Action<string, string, Action<int>> DownloadPythonByWifi;
        public static Action<string, Action<bool>> SensitiveWordCheck;
        public static Action<string> FetchOnlineDropdownOptionsForBoard;

        // What the app tells the page (the page hands these in).
        public static Action<bool> StartScratch;
        public static Action StopScratch;

        /// <summary>Raised when the code/blocks tab is switched; true means the code tab.</summary>
        public static event Action<bool> OnToggleTab;

        /// <summary>Raised when a block module (extension) is chosen.</summary>
        public static event Action<string> ModuleSelected;

        /// <summary>Raised when the learner confirms or cancels a purchase offered by the IDE.</summary>
        public static event Action<bool> PurchaseConfirmed;

        /// <summary>Chooses a block module (extension) by name.</summary>
        public static void OnModuleSelect(string moduleName)
        {
            ModuleSelected?.Invoke(moduleName);
        }

        /// <summary>Reports the learner's answer to a purchase offer.</summary>
        public static void TrackIDEPurchaseConfirm(bool confirm)
        {
            PurchaseConfirmed?.Invoke(confirm);
        }

        /// <summary>Checks the current code: calls back true when the IDE holds code, false when it is empty.</summary>
        public static void CheckCode(Action<bool> callback)
        {
            callback?.Invoke(!string.IsNullOrWhiteSpace(CurrentCode));
        }
    }
}
