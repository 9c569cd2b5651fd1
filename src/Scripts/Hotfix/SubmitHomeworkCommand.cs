/*
 * Submits the current project as homework in a fixed chain of steps. It gets the sb3 bytes from
 * the IDE, uploads them to OSS, and posts a homework record with the returned URL. It then posts
 * learning progress, merges the returned progress into the Scratch2D proxy, tracks how long the
 * submission took, loads homework if none is held, and sends CMD_CHAPTER_COMPLETE. Each checked
 * failure tracks an error, logs it, closes the modal wait and returns, so the completion
 * notification is sent only after every step has passed.
 */
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class SubmitHomeworkCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        async void ExecuteAsync(INotification notification)
        {
            // Both proxies are fetched before the try so the catch block can still report through
            // mainProxy.
            Scratch2DProxy mainProxy = VeryFacade.Instance.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            try
            {
                mainProxy.TrackTechClassHomeworkSubmitClick();
                // The start time is taken before any network work, so submitInterval covers the
                // whole chain of steps.
                long startTime = TimeSource.UnixTimeMilliseconds();//获取提交开始时间
                HotLog.Debug("Begin Submit Homework");
                byte[] sb3Data = await ScratchIDEProxy.GetSb3Data();
                // Null and zero-length data are both treated as a failed save, and the modal wait
                // is closed on this early exit.
                if (sb3Data == null || sb3Data.Length == 0)
                {
                    mainProxy.TrackTechKeyPointChapterError((int)LearningErrorType.SaveSb3ToCloudFailed, $"SubmitHomework sb3Data invalid");
                    HotLog.Error("SubmitHomework sb3Data invalid");
                    UIModule.CloseModalWait();
                    return;
                }

                string destFileName = $"{appProxy.UserId}-{TimeSource.UnixTimeMilliseconds()}.sb3";
                WebAPI webApi = WebAPI.Instance; 
                string uploadUrl = await webApi.UploadToOss(appProxy.UserId, sb3Data,
                    ".sb3", "sb2", MultiCdnUpload.SceneId.Project);
                // A null or empty URL means the upload failed and leads to the else branch below.
                if (!string.IsNullOrEmpty(uploadUrl))
                {
                    HotLog.Debug("SubmitHomework sb3 success, url is " + uploadUrl);
                    JsonData bodyData = mainProxy.FillSaveFileDataBody(uploadUrl, "PUBLISHED", appProxy.UserId);
                    await webApi.PostHomework(bodyData);
                    // errorCode is read from the shared WebAPI instance after the call, so it
                    // reflects this most recent request.
                    if (webApi.errorCode != 0)
                    {
                        mainProxy.TrackTechKeyPointChapterError((int)LearningErrorType.WebAPIError,$"PostHomework errorCode " + webApi.errorCode);
                        HotLog.Error("PostHomewrok Failed with errCode " + webApi.errorCode);
                        UIModule.CloseModalWait();
                        return;
                    }
                }
                else
                {
                    mainProxy.TrackTechKeyPointChapterError((int)LearningErrorType.SaveSb3ToCloudFailed, $"SubmitHomework upload sb3Data failed");
                    HotLog.Error("SubmitHomework sb3 failed, uploadurl is null");
                    UIModule.CloseModalWait();
                    return;
                }

                JsonData postData = mainProxy.GetPostLearningProgressData(appProxy.UserId);
                await webApi.PostLearningProgress(postData);
                if (webApi.errorCode != 0)
                {
                    mainProxy.TrackTechKeyPointChapterError((int)LearningErrorType.WebAPIError, $"PostLearningProgress errorCode " + webApi.errorCode);
                    HotLog.Error(webApi.errorMsg);
                    UIModule.CloseModalWait();
                    return;
                }

                // requestedData on the same instance now holds the PostLearningProgress response.
                // A null data node skips the merge and the chapter-finish event, but the submit
                // still counts as a success.
                JsonData dataBody = webApi.requestedData["data"];
                if (dataBody != null)
                {
                    LearningProgressItem progressData = new LearningProgressItem();
                    progressData.TryParse(dataBody);
                    mainProxy.LearningProgressData.Add(progressData);
                    if (dataBody.ContainsKey("completeChapter"))
                    {
                        mainProxy.SelectedUnit.completeChapter = (int)dataBody["completeChapter"];
                    }

                    mainProxy.LearningEventFinishChapter();
                }
                
                // The millisecond difference is narrowed to int, e.g. a start of 1000 and an end
                // of 3500 give 2500.
                int submitInterval = (int)(TimeSource.UnixTimeMilliseconds() - startTime);//获取提交沙宿
                mainProxy.TrackTechClassHomeworkSubmitSuccess(submitInterval);

                // Homework is fetched only when the proxy does not already hold one.
                if (!mainProxy.HasHomework)
                {
                    await mainProxy.GetHomework(appProxy.UserId);
                }

                Facade.SendNotification("CMD_CHAPTER_COMPLETE");
            }
            catch (System.Exception e)
            {
                // Every exception is tracked under SaveSb3ToCloudFailed with its message appended,
                // then shown to the user in a message box.
                mainProxy.TrackTechKeyPointChapterError((int)LearningErrorType.SaveSb3ToCloudFailed, $"SubmitHomework"+e.Message);
                HotLog.Error(e.Message);
                await UIModule.MsgBox(I18NEx.Str("Error"), e.Message);
            }
        }
    }
}
