/*
 * Starts a homework-correction session from the launch argument. It downloads the solution at the
 * homework URL, parses it into a run context and picks the start project. It then hides the
 * bootstrap screen and asks the IDE to open the product, reporting progress from 10. Any failure
 * along the way shows an error box and quits the application.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using Hetu;
using Hetu.IDE;
using Hetu.IDE.UI;
using PureMVC.Patterns.Proxy;
using Scripts.Application;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;
using VeryFS.Creation.Common;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;
using RectTransform = UnityEngine.RectTransform;

namespace Scripts.Hotfix
{
    public class Scratch3DHomeworkCorrectionCommand : VeryCommand
    {
        const string TAG = "Scratch3DHomeworkCorrectionCommand";

        /// <summary>
        /// Starts the async work and returns at once, without waiting for loading to finish.
        /// </summary>
        public override void Execute(PureMVC.Interfaces.INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(PureMVC.Interfaces.INotification notification)
        {
            // Every exception below, including an empty URL or a failed load, ends in the catch
            // block, which shows the error and then quits.
            try
            {
                Scratch3DHomeworkCorrectionArgument args = AppModule.LaunchArgument as Scratch3DHomeworkCorrectionArgument;
                if (string.IsNullOrEmpty(args.data.homeworkUrl))
                {
                    throw new System.Exception("作业地址为空！");
                }
                var context = new CreativeProjectRunContext(new CreativeProjectFile())
                {
                    mode = "1"
                };

                // Prefetch solution resources.
                string solutionUrl = args.data.homeworkUrl;
                // The project type is set before loading, and the context is set to the same type
                // after a successful parse.
                Project.InitAs(ProjectType.Creative3D);
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "加载工程数据...");
                if (!await LoadSolution(context, solutionUrl))
                {

                    HotLog.Debug(TAG + "Load solution url=" +
                        solutionUrl + " failed!");
                    throw new System.Exception("加载作业失败,url=" + solutionUrl);
                }
                // The loading bar stops at 10 here, and the open command resumes from 10 through
                // SetStartProgress.
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 10);

                // Starts on the project whose uuid equals the solution's init value. If none
                // matches, it falls back to index 0, so a solution with a missing or unknown init
                // still opens its first project.
                int defaultIndex = context.solution.projects.FindIndex(x => x.uuid == context.solution.init);
                if (-1 == defaultIndex)
                {
                    defaultIndex = 0;
                }
                // The bootstrap screen is hidden only after loading succeeds, so it stays up while
                // retry prompts are shown.
                AppModule.HideBootstrap();
                var facade = VeryFacade.Instance;
                facade.SendNotification("Hetu.IDE.CMD_OPEN_CREATIVEPRODUCT", RunCreativeProjectParameter.FromContext(context, defaultIndex).SetStartProgress(10));
            }
            catch (System.Exception e)
            {
                await UIModule.MsgBox(I18NEx.Str("Error"), "运行作业批改失败,错误=" + e, MsgBoxType.OK);
                UnityEngine.Application.Quit();
            }
        }
        /// <summary>
        /// Returns true after the solution is downloaded and parsed into context. Returns false if
        /// the user cancels a retry prompt.
        /// </summary>
        private async FSTask<bool> LoadSolution(CreativeProjectRunContext context, string solutionUrl)
        {
            HotLog.Debug(TAG + "Load solution from url=" + solutionUrl);
            // Step 1: 下载解决方案.
            CloudFile solutionFile = (CloudFile)await CloudStorage.Instance.GetOrCreate<CloudFile>(solutionUrl, "")
                .SetType(CloudFile.Type.Temporary)
                .LoadFromCloud(true);

            // When the download is invalid, the user may retry. A retry calls this method again
            // with the same arguments and downloads again, so each retry adds one more level of
            // awaits.
            if (StorageState.Invalid == solutionFile.state)
            {
                UnityEngine.Debug.Log($"{TAG} LoadSolution failed, solution is not valid");
                int ret = await UIModule.MsgBox("加载失败", "拉取解决方案失败，是否重试？", MsgBoxType.OKCancel);
                if (ret == 1)
                {
                    return await LoadSolution(context, solutionUrl);
                }

                return false;
            }
            HotLog.Debug(TAG + "Load solution from url=" +
                solutionUrl + " success!");
            byte[] bys = solutionFile.file.GetBytes();
            HotLog.Debug(TAG + "Load solution get bytes");
            bool success = await CreativeSolutionLoader.Load(bys, context);
            HotLog.Debug(TAG + "CreativeSolutionLoader load result=" + success);
            if (!success)
            {
                // A parse failure shows the loader's last error. Retrying repeats the download as
                // well as the parse.
                int ret = await UIModule.MsgBox("加载失败", CreativeSolutionLoader.LastError, MsgBoxType.OKCancel);
                if (ret == 1)
                {
                    return await LoadSolution(context, solutionUrl);
                }
                return false;
            }
            context.SetProjectType(ProjectType.Creative3D);
            return true;

        }
    }
}
