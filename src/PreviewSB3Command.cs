/*
 * Prepares the Scratch IDE for a teacher-side preview of an SB3 project, then loads LoadingScene.
 * ExecuteAsync first waits for the video plugin thread and the extension loading to settle. When
 * the launch argument names an arrangement, it picks a backend address from apienv, fetches the
 * course JSON with LoadMortonConfig and builds a MortonPlayer from it. InitProxy resets user and
 * chapter data, registers loading callbacks and chooses the IDE mode. InitSb3Path then records
 * whether the project comes from a URL or a local path. Any exception shows an error box and quits
 * the application.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using IDEGUI;
using IDEGUI.Data;
using CorrectType = IDEGUI.Data.CorrectType;
using Scripts.Application;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using ScratchIDE.Proxy;
using LitJson;
using PureMVC.Interfaces;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

public class PreviewSB3Command : VeryCommand
{
    // 课程地址，分别对应online、testing-1，...，testing-10
    private static readonly string[] assetPathList = new[]
	{
        "https://morton.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing1.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing2.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing3.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing4.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing5.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing6.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing7.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing8.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing9.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing10.platform.example/merton-backend/arrangement/detail/{0}",
        "https://morton.testing.platform.example/merton-backend/arrangement/detail/{0}",
    };

    public override void Execute(INotification notification)
    {
        // Returns at once; ExecuteAsync continues after its awaits, and its catch handles every
        // failure during preview start-up.
        ExecuteAsync(notification);
    }

    private async void ExecuteAsync(INotification notification)
    {
        try
        {
            var previewSb3 = AppModule.LaunchArgument as PreviewSB3Argument;
            // Any other launch argument ends in the catch below: an error box, then quit.
            if (previewSb3 == null) { throw new ApplicationException("PreviewSB3Argument is null!"); }
            // 插件加载完成后且画面上已经推流完MP4后再执行编辑器初始化逻辑
            while (PluginVLC.onThreading) { await VeryFS.Framework.Runtime.UnityAsyncExtensions.AsTask( new WaitForEndOfFrame()); }

            // PreviewSB3Argument的逻辑保利用插件版本提示更新的流程
            while (ScratchIDE.Proxy.ExtensionManager.ExtensionStatus != ScratchIDE.Proxy.ExtensionManager.ExtensionLoadStatus.UNINITIALISED
                && ScratchIDE.Proxy.ExtensionManager.ExtensionStatus != ScratchIDE.Proxy.ExtensionManager.ExtensionLoadStatus.SUCCESS)
            {
                // Polls every 100 ms until the extension manager reports UNINITIALISED or SUCCESS;
                // while the status is anything else, the loop keeps waiting.
                await FSTask.Delay(100);
            }

            // A positive arrangement ID means a course-bound preview, whose question template
            // picks the IDE mode. Zero or a negative ID means a standalone project, whose mode
            // comes from argument.mode.
            if (previewSb3.arrangementId > 0)
            {
                Dravilix.Morton3D.Player.MortonPlayer config = null;
                // 加载课程配置，根据配置连接服务器
                var env_index = Array.FindIndex(assetPathList,(string x) => x.Contains("."+ previewSb3.apienv+"."));
                // FindIndex returns the first address containing apienv bounded by dots. For
                // example, apienv testing1 matches only the testing1 entry and not testing10,
                // because the dots delimit the name. An apienv that matches nothing falls back to
                // the first address.
                if (-1 == env_index)
                {
                    env_index = 0;//不匹配时，使用第一个地址，和之前逻辑一致
                }
                // LoadMortonConfig either returns a player or throws. A throw reaches the catch
                // before any proxy setup happens.
                config = await LoadMortonConfig(assetPathList[env_index], previewSb3.arrangementId);
                
                InitProxy(previewSb3, config);
                config = null;
            }
            else
            {
                InitProxy(previewSb3, null);
            }
            // Must follow InitProxy, which creates the DataChapter whose chapterUrl this may set.
            InitSb3Path(previewSb3.url);
            
            // Reached only when every step above has succeeded.
            SceneManager.LoadScene("LoadingScene");
        }
        catch (Exception e)
        {
            HotLog.Error(e.Message);
            // MsgBox is awaited, so the user dismisses the message before Quit is called.
            await UIModule.MsgBox($"{I18NEx.Str("Error")}", $"{e.Message}", MsgBoxType.Yes);
            HotLog.Info("[PreviewSB3]QuitApplication when exception occurs");
            Application.Quit();
        }
    }

    private async FSTask<Dravilix.Morton3D.Player.MortonPlayer> LoadMortonConfig(string assetPath, int courseId)
    {
        // The chosen address carries a {0} slot; for example, course ID 1234 replaces {0} with
        // 1234.
        var resPath = string.Format(assetPath, courseId);
        Debug.Log("DoLoadConfig resPath=" + resPath);
        var request = UnityWebRequest.Get(resPath);
        await request.SendWebRequest();
        // Unity reports both connection errors and HTTP error statuses as a result other than
        // Success, and either becomes an exception here.
        if (request.result != UnityWebRequest.Result.Success)
        {
            throw new Exception("LoadMortonConfig for course id=" + courseId + " failed!");
        }

        var jsonData = JsonMapper.ToObject(request.downloadHandler.text);
        if (jsonData == null)
        {
            throw new Exception($"LoadMortonConfig Text Error ID ={resPath},Error = {request.error}");
        }

        // The server signals success in the JSON code field. Any value other than 200 is treated
        // as a failed load even when the HTTP request succeeded.
        var code = ((IJsonWrapper)jsonData["code"]).GetInt();
        if (code != 200)
        {
            throw new Exception($"Load Faild ID ={resPath},code = {code}");
        }

        CourseProxy.InitCustomQuestionTemplate();

        return new Dravilix.Morton3D.Player.MortonPlayer(jsonData);
    }

    private void InitProxy(PreviewSB3Argument argument, Dravilix.Morton3D.Player.MortonPlayer config)
    {
        // Restores saved user and IDE data, then overwrites them with placeholders: a new chapter
        // whose IDs are all -1, in author mode with release correct type, and a user with ID -1
        // and an empty profile.
        DataManager.Instance.User.Restore();
        DataManager.Instance.IDEData.Restore();
        var dataChapter = new DataChapter();
        DataManager.Instance.Chapter = dataChapter;
        dataChapter.subjectId = -1;
        dataChapter.courseId = -1;
        dataChapter.unitId = -1;
        dataChapter.chapterId = -1;
        dataChapter.projectId = -1;
        dataChapter.classId = -1;
        dataChapter.chapterUrl = "";
        dataChapter.useKeypad = false;
        dataChapter.title = "";
        dataChapter.desc = "";
        dataChapter.mode = ChapterMode.AUTHOR;
        dataChapter.correctType = CorrectType.RELEASE;
        DataManager.Instance.User.userId = -1;
        DataManager.Instance.User.age = 0;
        DataManager.Instance.User.avatar = "";
        DataManager.Instance.User.isGirl = false;
        DataManager.Instance.User.nickName = "";
        ScratchIDEProxy.SetHost(WebAPI.Instance.strHost, WebAPI.Instance.AssetHost);
        // Among the callbacks registered here, one reports a user ID of -1. The async one hides
        // the bootstrap screen and opens the common loading popup only if it is not already
        // visible. The next one hides the loading popups through notifications, and the one taking
        // tip and progress forwards both to the loading UI.
        ScratchIDEProxy.RegisterListener(null, null, null, null, null, () => -1, null, null, async () =>
            {
                AppModule.HideBootstrap(); //首帧截屏后，立即关闭Bootstrap，为了后续转圈动画可以兼容
                //loading 打开后不会关闭，loading的销毁操作会导致很多资源丢失
                if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            },
            () =>
            {
                //loading 打开后不会关闭，loading的销毁操作会导致很多资源丢失
                VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");
            },
            (tip, progress) =>
            {
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", tip);
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", progress);
            },
            null
        );

        if (argument.arrangementId > 0)
        {
            // On this branch ExecuteAsync always passes the player it just loaded, since
            // LoadMortonConfig returns one or throws.
            if (config == null) { throw new Exception($"Course id {argument.arrangementId} with null config is not allowed!"); }

            // 加载课程
            var question = config.GetQuestion(argument.questionId);
            // questionId must name a question in this course; otherwise the caller's catch shows
            // an error box and quits.
            if (question == null)
            {
                throw new Exception($"Question id {argument.questionId} is not found in course {argument.arrangementId}");
            }

            // Reset first, so only the hardware and Scratch 2D templates can turn it on; the
            // Python and default cases leave it false.
            IDEProxy.isOfficialIDE3 = false;
            // For example, a HardwareScratchMortonQuestionTemplate selects HardwareSB3Mode, and a
            // template matched by no case falls back to PureSB3Mode.
            switch (question.template)
            {
                case HardwareScratchMortonQuestionTemplate hardTemplate:
                    IDEProxy.isOfficialIDE3 = hardTemplate.IsOfficialIDE3; //sb3硬件请求扩充Block并使用修改过的scratch-vm
                    IDEProxy.Mode = ScratchIDEMode.HardwareSB3Mode; //sb3硬件模式使用扩展插件
                    break;
                case RabbitRobotPythonTemplate pytonTemplate:
                    IDEProxy.Mode = ScratchIDEMode.RabbitRobotPython;
                    break;
                case Scratch2DMortonQuestionTemplate scratch2DMortonQuestionTemplate:
                    IDEProxy.Mode = ScratchIDEMode.PureSB3Mode;//sb3使用原始的scratch-vm
                    IDEProxy.isOfficialIDE3 = scratch2DMortonQuestionTemplate.IsOfficialIDE3;//通过数据区别加载的snap还是original编辑器
                    break;
                default:
                    IDEProxy.Mode = ScratchIDEMode.PureSB3Mode;//sb3使用原始的scratch-vm
                    break;
            }
        }
        else
        {
            // Mode 1 selects PureSB3Mode, 2 selects RabbitRobotPython, and any other value,
            // including 0, selects HardwareSB3Mode. isOfficialIDE3 is not touched on this branch,
            // so it keeps whatever value it already had.
            switch (argument.mode)
            {
                case 1:
                    IDEProxy.Mode = ScratchIDEMode.PureSB3Mode;
                    break;
                case 2:
                    IDEProxy.Mode = ScratchIDEMode.RabbitRobotPython;
                    break;
                default:
                    IDEProxy.Mode = ScratchIDEMode.HardwareSB3Mode; //本地预览默认硬件模式，方便教老师调试
                    break;
            }
        }
        
        // Set after both branches, so every preview runs in teacher mode and preview mode.
        IDEProxy.IsTeacherMode = true;
        IDEProxy.IsPreviewMode = true;
    }

    private void  InitSb3Path(string sb3Path)
    {
        // A null or empty path leaves Context and chapterUrl as InitProxy left them.
        if(!string.IsNullOrEmpty(sb3Path))
        {
            if (sb3Path.StartsWith("https://") || sb3Path.StartsWith("http://"))
            {
                Context.isOpenLocal = false;
                DataManager.Instance.Chapter.chapterUrl = sb3Path;
            }
            else
            {
                Context.isOpenLocal = true;
                Context.projectLocalPath = sb3Path;
            }
        }
    }
}
