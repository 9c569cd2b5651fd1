/*
 * Reads local log files and talks to a web API for logging and device data. It reads a log file as
 * UTF-8 text with retries, and runs a forced log upload while holding the isAutoUploading flag. It
 * polls the server to learn whether logs should be reported and how often, fetches dropdown
 * options for protocol-4 control boards, and rebuilds HardwareOnlineInfos for the current learning
 * unit. Several methods log their errors or return them as text instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {

        /// <summary>
        /// Returns the file's contents decoded as UTF-8, or a message string when the file is
        /// missing, every read fails, or any non-IO exception occurs, so callers always get text
        /// back.
        /// </summary>
        public async FSTask<string> GetCustomLog(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return $"file: {filePath} is not exist!";
            }

            const int maxRetries = 3;
            // Only IOException is retried, with a 50 ms pause between attempts. For example, with
            // three failures, i=0 and i=1 wait and retry, while i=2 breaks out to the final
            // message without waiting.
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    var bytes = ResourceModule.ReadAllBytes(filePath);
                    return System.Text.Encoding.UTF8.GetString(bytes);
                }
                catch (IOException)
                {
                    if (i >= maxRetries - 1)
                        break;
                    await FSTask.Delay(50);
                }
                catch (Exception e)
                {
                    return $"GetCustomLog() filePath = {filePath} Exception{e}";
                }
            }

            return $"GetCustomLog() filePath = {filePath} retry 3 times failed";
        }

        public async FSTask ForceUploadLog()
        {
            // The flag is raised before the await so other code reading it sees an upload in
            // progress. The finally block clears it even when DoUploadLog throws.
            isAutoUploading = true;
            try
            {
                await DoUploadLog(false);
            }
            catch (Exception e)
            {
                Debug.Log($"DoUploadLog() error = {e}");
            }
            finally
            {
                isAutoUploading = false;
            }
        }

        /// <summary>
        /// On a "200" code, this stores the server's reportFlag and interval into needReport and
        /// askInterval. Any failure is only logged, leaving both fields unchanged.
        /// </summary>
        async FSTask Ask4CheckUploadLog()
        {
            try
            {
                var api = WebAPI.Instance;
                var logCmdInfo = await api.GetLogCMDInfo(UserId);
                if (string.IsNullOrWhiteSpace(logCmdInfo))
                {
                    Debug.Log($"the userid = {UserId}GetLogCMDInfo fail");
                    return;
                }

                var res = JsonMapper.ToObject(logCmdInfo);
                if (res != null)
                {
                    string status = res["code"].ToString();
                    string msg = string.Empty;
                    if (status.Equals("200"))
                    {
                        var dataValue = res["data"];
                        // TryParse writes its default when parsing fails, so an unparsable
                        // reportFlag turns reporting off. An unparsable interval becomes 0, which
                        // the clamp then raises to 5.
                        bool.TryParse(dataValue["reportFlag"].ToString(), out needReport);
                        float.TryParse(dataValue["interval"].ToString(), out askInterval);
                        // This keeps the interval between 5 and 3600; for example, a server value
                        // of 7200 becomes 3600.
                        askInterval = Utils.Clamp(askInterval, 5f, 3600f);
                        Debug.Log($"askInterval = {askInterval}");
                        Debug.Log($"needReport: {needReport.ToString()}");
                    }
                    else
                    {
                        msg = res["msg"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Ask4CheckUploadLog error {e?.Message}");
            }
        }

        public async FSTask FetchAllOnlineDropdownOptions()
        {
            var tasks = new List<FSTask>();
            foreach (var pair in Singleton<HardwareManager>.Instance.ControlBoardBuilder)
            {
                if (pair.Value.ProtocolVersion == 4)
                {
                    var boardName = pair.Value.TestOkName;
                    tasks.Add(WebAPI.Instance.FetchAndCacheOnlineDropdownOptions(boardName));
                }
            }

            // Every task is created before the first await and then awaited in list order. The
            // method finishes only when all have finished, and a faulted task's exception surfaces
            // at its await.
            foreach (var task in tasks)
            {
                await task;
            }
        }

        public async FSTask RefreshHardwareOnlineInfos()
        {
            var api = WebAPI.Instance;
            // The list is cleared before the request, so it stays empty when the request reports
            // an error.
            HardwareOnlineInfos.Clear();
            var unit = GetLearningUnit();
            long unitId = -1;
            long unitVersion = 0;
            if (unit != null)
            {
                unitId = unit.unitId;
                if (unit.detailInfo != null)
                {
                    // This prefers detailInfo.unitVersion unless it is -1 or lower, then
                    // unit.unitVersion if positive, else 0. For example, -1 and 3 give 3. Without
                    // a unit, the id is -1 and the version is 0.
                    unitVersion = unit.detailInfo.unitVersion > -1 ? unit.detailInfo.unitVersion : unit.unitVersion > 0 ? unit.unitVersion : 0;
                }
            }

            await api.GetBindDevice(UserId, unitId, unitVersion);
            // errorCode and requestedData live on the shared WebAPI instance and are read right
            // after this call, which they describe.
            if (api.errorCode == 0)
            {
                var data = api.requestedData["data"];
                var devices = data["devices"];
                for (int i = 0; i < devices.Count; i++)
                {
                    var item = devices[i];
                    HardwareOnlineInfos.Add(HardwareOnlineInfo.FromJson(item));
                }
            }
            else
            {
                Debug.LogFormat("alex--- {0} get hardware online info has error {1}:{2}", UserId, api.errorCode, api.errorMsg);
            }
        }
    }
}
