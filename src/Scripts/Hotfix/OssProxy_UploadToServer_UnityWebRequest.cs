using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Uploads an .sb3 archive with server-known assets removed, then polls the returned task until
    /// a CDN URL is ready. Every step returns null on failure.
    /// </summary>
    public class OssProxy_UploadToServer_UnityWebRequest
    {
        public const int ErrTaskNotFound   = 500001;
        public const int ErrTaskWaiting    = 500002;
        public const int ErrTaskProcessing = 500003;
        public const int ErrTaskFail       = 500004;
        public async FSTask<string> AsyncUploadToServer(string fileName, byte[] data)
        {
            var headerContent = "application/octet-stream";
            // The uploaded name always gets a ".sb3.tmp" suffix.
            var url           = WebAPI.Instance.ServerTcpUrl + "/pangu3d-file-api/v1/upload?" + "filename=" + fileName + ".sb3.tmp";
            var response      = string.Empty;
            var www           =  UnityWebRequest.Put(url, data);
            try
            {

                www.method = "PUT";
                

                www.SetRequestHeader("Content-Type", headerContent);
                
                www.SetRequestHeader("Ht_system", DeviceInfo.OS);

                www.timeout = 20000;
                www.SendWebRequest();

                var retryTime = 0;
                // 200 checks at 100 ms apart cap the wait at roughly 20 s. UnityWebRequest.timeout
                // is in seconds, so this loop is what bounds the wait.
                while (retryTime < 200)
                {
                    if (www.isDone)
                    {
                        if (www.result == UnityWebRequest.Result.Success)
                        {
                            response = www.downloadHandler.text;
                            // Dispose on every exit path, because the request holds native
                            // resources.
                            www.Dispose();
                            return response;
                        }
                        else
                        {
                            break;
                        }
                    }

                    retryTime++;
                    await FSTask.Delay(100);
                }

                www.Dispose();
                return null;
            }
            catch (System.Exception e)
            {
                www.Dispose();
                return null;
            }           
        }

        public string[] GetFileNames(byte[] sb3Data)
        {
            var lstName           = new List<string>();
            var sourceZipArchive        = new ZipArchive(new MemoryStream(sb3Data), ZipArchiveMode.Read, true);
            for (int i = 0; i < sourceZipArchive.Entries.Count; ++i)
            {
                var name = sourceZipArchive.Entries[i].Name;
                // Name is the bare file name without its folder. .json and .xml entries are never
                // offered for deduplication, so the project metadata always travels in the
                // archive.
                if (name.EndsWith(".json") || name.EndsWith(".xml"))
                {
                    continue;
                }
                lstName.Add(name);
            }

            return lstName.ToArray();
        }
        

        public byte[] FilterSb3File(byte[] sb3Data, List<string> existFileNames)
        {
            using (var newStream = new MemoryStream())
            {
                using (var newSb3 = new MemoryStream(sb3Data))
                {
                    // A MemoryStream built over a byte array cannot grow, but Update mode must
                    // rewrite and resize the archive. The data is copied into an expandable stream
                    // first.
                    newSb3.CopyTo(newStream);
                }

                // Rewind after the copy so the archive reads from the start rather than from the
                // end.
                newStream.Position = 0;
                // leaveOpen is true so newStream stays usable after the archive is disposed.
                // Disposing the archive is what writes the central directory, so ToArray must run
                // after this block ends.
                using (var sb = new ZipArchive(newStream, ZipArchiveMode.Update, true))
                {
                    // Walk backwards because Delete removes the entry from Entries, so a forward
                    // index would skip the entry after each deletion.
                    for (var i = sb.Entries.Count - 1; i >= 0; --i)
                    {
                        var name = sb.Entries[i].Name;
                        if (!existFileNames.Contains(name))
                        {
                            continue;
                        }

                        sb.Entries[i].Delete();
                    }

                    var json  = new LitJson.JsonData();
                    var arr   = new JsonData();
                    arr.SetJsonType(JsonType.Array);
                    foreach (var name in existFileNames)
                    {
                        arr.Add(name);
                    }

                    json["existFile"] = arr;
                    
                    
                    // Tells the server which stripped asset names it must supply from its own
                    // store. It lists every name in existFileNames, including any not found in the
                    // archive.
                    var newAttr       = sb.CreateEntry("attr.json");
                    using (var s = newAttr.Open())
                    {
                        using (StreamWriter sw = new StreamWriter(s))
                        {
                            sw.Write(json.ToJson());
                        }
                    }
                }
                
                return newStream.ToArray();
            }
            
        }

        public async FSTask<List<string>> GetExistFilenames(byte[] uploadData)
        {
            var api = WebAPI.Instance;
            var lstExistFilename = new List<string>();

            string[] filename = GetFileNames(uploadData);
            try
            {
                
                await api.CheckFileExsit(filename);
                if (api.errorCode == 200)
                {
                    if (api.requestedData.ContainsKey("data"))
                    {
                        var data = api.requestedData["data"];
                        if (data.ContainsKey("existFile"))
                        {
                            for (int i = 0; i < data["existFile"].Count; ++i)
                            {
                                lstExistFilename.Add(data["existFile"][i].ToString());
                            }
                        }
                    }
                }
                else
                {
                    // An empty list means nothing is known to exist. null is kept for failure so
                    // the caller can tell the two apart.
                    return null;
                }
            }
            catch (System.Exception e)
            {
                return null;
            }

            return lstExistFilename;
        }
        
        public async FSTask<string> UploadToServer(string fileName, byte[] uploadData)
        {
            var lstExistFile = await GetExistFilenames(uploadData);
            // null means the existence check failed. The whole upload stops instead of sending the
            // unfiltered archive.
            if (lstExistFile == null)
            {
                return null;
            }

            var newUploadData = FilterSb3File(uploadData, lstExistFile);
            var            wjId  = await AsyncUploadToServer(fileName, newUploadData);
            if (wjId == null)
            {
                return null;
            }
            
            var            json  = JsonMapper.ToObject(wjId);
            if (json.ContainsKey("data"))
            {
                var d = json["data"];
                if (d.ContainsKey("taskId"))
                {
                    var taskId = d.ReadString("taskId", "");
                    var url    = await WaitToGetUrl(taskId);
                    return url;
                }
            }
            return null;
        }

        public async FSTask<string> WaitToGetUrl(string taskId)
        {
            int i   = 0;
            var api = WebAPI.Instance;
            // 20 polls, each preceded by a 1 s delay, give the server about 20 s plus request time
            // to finish processing. Waiting first gives a new task time to register.
            while (i < 20)
            {
                await FSTask.Delay(1000);
                await api.GetFileUrl(taskId);
                if (api.errorCode == 200)
                {
                    var d = api.requestedData["data"];
                    if (d.ContainsKey("cdnUrl"))
                    {
                        var uploadUrl = d.ReadString("cdnUrl", "");
                        if (!string.IsNullOrWhiteSpace(uploadUrl))
                        {
                            Debug.LogError("上传完成--------" + uploadUrl);
                            return uploadUrl;
                        }
                    }
                }
                else if (api.errorCode == ErrTaskNotFound)
                {
                    return null;
                }
                else if (api.errorCode == ErrTaskFail)
                {
                    return null;
                }

                i++;
            }

            return null;
        }
        
    }
}
