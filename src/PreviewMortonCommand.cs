/*
 * Prepares and starts a debug preview of one course named by the launch argument. Execute hands
 * off to ExecuteAsync, which deletes any earlier copy of the course under the persistent bundle
 * folder, downloads its zip and unpacks it there through Unzip. It then merges the course's
 * checklist manifest into the global manifest and sends CMD_START_MORTON with the course ID in
 * debug mode. An empty download or any download or unzip exception shows a message box and asks
 * the application to quit.
 */
using PureMVC.Interfaces;
using Scripts.Hotfix;
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

public class PreviewMortonCommand : VeryCommand
{
    /// <summary>
    /// Returns at once; the work runs in ExecuteAsync, which carries on across its awaits after
    /// Execute has returned.
    /// </summary>
    public override void Execute(INotification notification)
    {
        ExecuteAsync(notification);
    }

    private async void ExecuteAsync(INotification notification)
    {
        Debug.Log("notification notification");
        var launchArgument = AppModule.LaunchArgument;
        // Any other kind of launch argument, or none, makes the whole command do nothing.
        var prewArg = launchArgument as Scripts.Application.PrewMortonArgument;
        if (prewArg != null)
        {
            var dataObj = prewArg.data;
            // Stays 0 when the argument carries no data; then nothing is downloaded, but the
            // manifest step and CMD_START_MORTON still run with course ID 0.
            int courseID = 0;
            if (dataObj != null)
            {
                courseID = dataObj.objectId;
                string PersistentDir = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative;
                // The course is unpacked to the persistent path plus the bundle path plus
                // course/<id>; for example, ID 42 gives a folder ending in course/42. Removing it
                // first keeps files from an older package from lingering beside the new ones.
                string pkgPathOld = PersistentDir + string.Format("course/{0}", courseID);
                if (Directory.Exists(pkgPathOld))
                {
                    Debug.Log("delete old " + pkgPathOld);
                    Directory.Delete(pkgPathOld, true);
                }
                // Left through break after a successful unzip or after the empty-download message;
                // the catch path shows a message and asks the application to quit.
                while (true)
                {
                    try
                    {

                        string desPath = PersistentDir + string.Format("course/{0}", courseID);
                        // A missing URL is passed on as an empty string rather than null.
                        var urlData = dataObj.zipUrl ?? "";
                        Debug.Log("start down url = " + urlData);
                        using (UnityWebRequest request = UnityWebRequest.Get(urlData))
                        {
                            // The timeout is in seconds, so a request still running after three
                            // minutes is aborted.
                            request.timeout = 180;
                            request.certificateHandler = new AppWebRequestCert();

                            var asyncOperation = request.SendWebRequest();
                            var networkNotReachable = false;

                            // When the callback given to AsTask finds no network, it aborts the
                            // request and sets the flag. The flag becomes an exception below, so
                            // the offline case takes the same message-and-quit path as a request
                            // error.
                            await asyncOperation.AsTask(req =>
                            {
                                if (Application.internetReachability == NetworkReachability.NotReachable)
                                {
                                    req.Abort();
                                    networkNotReachable = true;
                                }
                            });

                            if (networkNotReachable) { throw new Exception("NetworkReachability.NotReachable"); }
                            if (!string.IsNullOrEmpty(request.error)) { throw new Exception(request.error); }

                            var bytes = request.downloadHandler.data;
                            //文件长度=0下载资源失败
                            if (bytes.Length != 0)
                            {
                                await Unzip(bytes, desPath);
                            }
                            else
                            {
                                await UIModule.MsgBox("资源下载失败", "请下载此课的资源再  预览", MsgBoxType.Yes);
                                Application.Quit();
                            }
                            
                            // Reached on both the unzip path and the empty-download path, so the
                            // loop does not repeat on either.
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("download package exception : {0}", e);
                        await UIModule.MsgBox("拉起app失败", e.Message ?? "", MsgBoxType.Yes);
                        Application.Quit();
                    }
                }

            }

            // 资源预处理
            if (ABLoader.Manifest != null && !ResourceModule.IsEditorLoadAsset)
            {
                // Reads the checklist from the freshly unpacked course folder and merges it into
                // the global manifest. This step is skipped when no global manifest is loaded or
                // when assets load in editor mode.
                var courseManifest = ABLoader.LoadManifest($"course/{courseID}/checklist", true);
                if (courseManifest != null) ABLoader.Manifest.Merge(courseManifest);
            }

            // 开始课程
            Facade.SendNotification("CMD_START_MORTON", new StartMortonCommand.CommandParam
            {
                mortonId = courseID,
                parentId = 0,
                isDebug = true,
            });
        }
    }

    /// <summary>
    /// Extracts every entry of an in-memory zip below extractPath, keeping the zip's folder
    /// structure.
    /// </summary>
    private async FSTask Unzip(byte[] zipBytes, string extractPath)
    {
        try
        {
            using (var memoryStream = new MemoryStream(zipBytes))
            using (var zip = new ZipArchive(memoryStream, ZipArchiveMode.Read))
            {
                var basePath = Path.GetFullPath(extractPath);
                // Without the trailing separator, a base of .../course/4 would also prefix-match
                // .../course/42/..., and entries could land in a sibling folder.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }

                foreach (var entry in zip.Entries)
                {
                    var destinationPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));
                    // Entry names such as ../x resolve above the target. For example, base
                    // /p/course/42/ with entry ../43/a.png becomes /p/course/43/a.png, which fails
                    // this test and is logged and skipped instead of written.
                    if (!destinationPath.StartsWith(basePath, StringComparison.Ordinal))
                    {
                        Debug.LogError("unzip skip entry outside target folder : " + entry.FullName);
                        continue;
                    }

                    // 确保目录存在
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                    // Directory entries end in a separator, so their Name is empty. The call above
                    // has already created the folder, and there is nothing to copy.
                    if (string.IsNullOrEmpty(entry.Name)) continue;

                    // File.Create truncates any existing file, so a file extracted over an older
                    // one replaces it.
                    using (var entryStream = entry.Open())
                    using (var fileStream = File.Create(destinationPath))
                    {
                        await entryStream.CopyToAsync(fileStream);
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Failures are logged and passed on, so the caller does not start the course with
            // a partial extraction.
            Debug.LogError("unzip error : " + e.Message);
            throw;
        }

    }
}
