/*
 * Opens a teacher-mode coding IDE named by a short mode string in the notification body. It first
 * passes a staff authorization check. The mode then picks a Python, C++ or newer C++ teacher
 * template and fills its commonInfo with the IDE type. Some modes also set file, project or
 * control-board settings. The question UI is shown after the end of the frame. An empty or null
 * mode, failed authorization or an unknown mode all stop the command before any UI is shown.
 */
using System;
using VeryFS.Framework.Runtime;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using Scripts.Hotfix.Hardware;
using VeryFS.Framework.App;
using Hetu.IDE;
using Hetu.IDE.UI;
using FairyGUI;
using UnityEngine.Networking;
using UnityEngine.UI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using Dravilix.Morton3D.Player.CPP;

namespace Scripts.Hotfix
{
    public class EnterSoftCodeCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async void ExecuteAsync(INotification notification)
        {
            AppProxy.CompressTextureSpecialProcess(null);

            var modeName = notification.Body as string;
            if (string.IsNullOrEmpty(modeName))
                return;

            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The authorization is awaited before any template is built. A false result shows a
            // network hint and aborts.
            bool authOk = await appProxy.EnsureTeacherModeStaffAuth(1000000000001L);
            if (!authOk)
            {
                VeryFacade.Instance.ShowHint("获取教研通用账号失败，请检查网络");
                return;
            }

            // The mode string picks the template class here and then picks the IDE settings on
            // commonInfo below. A name that is missing from these lists leaves pt null, and the
            // command stops.
            ICodeCommonTeacherTemplate pt = null;
            //只差模板
            if (modeName == "ps" || modeName == "pn" || modeName == "po" || modeName == "ph" || modeName == "xbpy"||modeName=="pps")
            {
                pt = new PythonTeacherModeTemplate();
            }
            else if (modeName == "cs" || modeName == "cn" || modeName == "co")
            {
                pt = new CppTeacherModeTemplate();
            }
            else if (modeName == "cs2" || modeName == "cn2" || modeName == "co2")
            {
                pt = new CppNewTeacherModeTemplate();
            }
            else if (modeName == "cc" || modeName == "cy")
            {
                pt = new CppNewTeacherModeTemplate();
            }
            if (pt == null)
                return;
            if (modeName == "ps" || modeName == "cs" || modeName == "cs2" || modeName == "pps")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.PtoS;
                // Only "pps" is marked as prepython; "ps", "cs" and "cs2" get false.
                pt.commonInfo.isPrepython = modeName == "pps";

            }
            else if (modeName == "pn" || modeName == "cn" || modeName == "cn2")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.Skulpt;
                // For example, "pn" opens code.py from the workspace project, while "cn" and "cn2"
                // get empty strings for both the file and the project.
                pt.commonInfo.defaultOpenFile = modeName == "pn" ? "code.py" : "";
                pt.commonInfo.projectUrl = modeName == "pn" ? "workspace" : "";
            }
            else if (modeName == "po" || modeName == "co" || modeName == "co2")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.OJ;
            }
            else if (modeName == "ph")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.PtoS;
                // "ph" and "xbpy" both set hardware mode 1 on the PtoS IDE. They differ only in
                // the board name, which is taken from each board class's BOARD_INFO.
                pt.commonInfo.hardwareMode = 1;
                pt.commonInfo.controlBoardType = DravilixMiniLite.BOARD_INFO.BoardName;
            }
            else if (modeName == "xbpy")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.PtoS;
                pt.commonInfo.hardwareMode = 1;
                pt.commonInfo.controlBoardType = DravilixDog.BOARD_INFO.BoardName;
            }
            else if (modeName == "cy" || modeName == "cc")
            {
                pt.commonInfo.ideType = PythonSoftIdeType.CC;
            }

            // The end of the frame is awaited after all of commonInfo is filled, and only then is
            // the UI shown.
            await new UnityEngine.WaitForEndOfFrame().AsTask();
            pt.ShowQuestionUI();
        }
    }
}
