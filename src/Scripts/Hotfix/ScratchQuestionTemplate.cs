/*
 * Implements the "scratchChallenge" question, which leaves the 3D player for the Scratch IDE. The
 * constructor builds the sb3 project URL from config and stores the mission texts in
 * Scratch2DProxy's CGS data. CreateAction records the question, which EnterIDE later copies into
 * the same CGS data. ShowQuestionUI waits for the end of the frame and shows the loading view at
 * 100. EnterIDE then initializes the IDE in Morton mode with the URL and hosts, registers
 * callbacks for stopwatch and event tracking, and loads LoadingScene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using Scripts.Brush;
using LitJson;
using ScratchIDEProxy = Scripts.Application.ScratchIDEProxy;

namespace Scripts.Hotfix
{
    public class ScratchQuestionTemplate : CustomQuestionTemplate
    {
        public const string TemplateName = "scratchChallenge";
        /// <summary>
        /// Made of httpPre, relativePath and suffix joined in order; it is empty when the config
        /// has no sb3Url section.
        /// </summary>
        public string _sb3Url;
        private Dravilix.Morton3D.Player.Question _question;

        /// <summary>
        /// The challenge commits no answer of its own (its project is the Scratch IDE's), so there
        /// is no draft to restore.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            return null;
        }

        public ScratchQuestionTemplate(IConfig config)
    : base(config)
        {
            if (config != null)
            {
                {
                    IConfig data = config.Read("sb3Url");
                    if (data != null)
                    {
                        string httpPre = data.ReadString("httpPre");
                        string relativePath = data.ReadString("relativePath");
                        string suffix = data.ReadString("suffix");
                        _sb3Url = httpPre + relativePath + suffix;
                    }
                    else
                    {
                        _sb3Url = "";
                    }
                }
                var description = new TaskDescription();
                // Always adds three entries, mission1 to mission3, with an empty string for any
                // missing key.
                for (int i = 1; i <= 3; i++)
                {
                    var task = config.ReadString($"mission{i}", "");
                    description.normalDes.Add(task);
                }
                var plusTask = config.ReadString("missionPlus", "");
                description.plusDes = plusTask;

                var proxy = VeryFacade.Instance.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                var cgsData = proxy.GetCGSData();
                // Without CGS data the description is built but not stored.
                if (cgsData != null)
                {
                    cgsData.TaskDescriptionObj = description;
                }
            }
            else
            {
                Debug.LogError("ScratchQuestionTemplate config is null");
            }
        }

        public override async void ShowQuestionUI()
        {
            // The loading view appears after the current frame ends, and progress is set to 100
            // after a short delay.
            await new WaitForEndOfFrame().AsTask();
            VeryFacade.Instance.NavigateView("Loading.Common");
            await FSTask.Delay(1);
            VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
            Debug.LogFormat("enter scratch2d {0}", _sb3Url);
            EnterIDE();
        }

        public override StageElementAction CreateAction(Dravilix.Morton3D.Player.Question q, IPlayer player, int errorCount)
        {
            // _question is set only here, so EnterIDE copies it into the CGS data only if this ran
            // first.
            _question = q;
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        private void EnterIDE()
        {
            var proxy = VeryFacade.Instance.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var cgsData = proxy.GetCGSData();
            if (cgsData != null)
            {
                cgsData.QuestionInfo = _question;
            }
            // Only the project URL and the false flag are given real values; every other argument
            // is -1 or null.
            ScratchIDEProxy.InitializeIDEData(-1, -1, -1, -1, -1, -1, _sb3Url, false, null, null, null, null, -1L, -1, null);
            ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.Morton, false);
            ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);
            ScratchIDEProxy.RegisterListener(
                () => {
                CourseProxy.Stop_SW();
                VeryFacade.Instance.SendNotification("CMD_IDE_ENTERED");
                }, null, null, null,
                (actionType, customParam) => { courseProxy?.TrackReportEvent(actionType, customParam); }, () => {
                    // Reports the challenge time from the CGS data, or -1 when there is none.
                    var proxy = VeryFacade.Instance.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
                    var cgsData = proxy.GetCGSData();
                    if (cgsData != null)
                    {
                        return cgsData.ChallengeTime;
                    }

                    return -1f;
                },
                null, null, () => { CourseProxy.Start_SW(); }, () => { CourseProxy.Stop_SW(); }, null, null);
            // LoadScene without a mode uses LoadSceneMode.Single, which unloads the current
            // scenes.
            SceneManager.LoadScene("LoadingScene");
        }
    }
}
