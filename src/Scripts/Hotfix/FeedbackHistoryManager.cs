/*
 * Keeps a per-user set of feedback ids that have already fired, so a feedback is not shown again
 * in a later session. Init loads the set once from a JSON file under the persistent data
 * directory. The file name is built from the AppProxy user id. IsTriggered and SaveTriggeredId
 * call Init themselves while the set is null. SaveTriggeredId rewrites the whole set as
 * {"ids":[...]} whenever a new id is added. Clear drops the set, so the next Init reads the file
 * and rebuilds the path again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using Scripts.Hotfix;

namespace Scripts.Hotfix
{
    public static class FeedbackHistoryManager
    {
        private static string fileDirPath => Path.Combine(UnityEngine.Application.persistentDataPath, "FindErrorCache");
        /// <summary>
        /// Assigned only in Init. SaveToFile writes to this path, so it depends on Init having run
        /// first.
        /// </summary>
        private static string FilePath;
        
        /// <summary>
        /// null means "not loaded yet". Init and the lazy checks in IsTriggered and SaveTriggeredId
        /// test for exactly this value.
        /// </summary>
        private static HashSet<string> _triggeredIds = null;

        public static void Clear()
        {
            _triggeredIds?.Clear();
            // Setting the field to null, rather than only emptying it, is what makes the next Init
            // reload the file and rebuild FilePath.
            _triggeredIds = null;
        }

        // 加载触发记录到内存，后续O(1)判断是否触发过
        public static void Init()
        {
            // Without this guard, a second Init would discard ids added since the first load that
            // are already in memory.
            if(_triggeredIds!=null) return;
            _triggeredIds = new HashSet<string>();;
            var apProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // The user id is joined to the name with no separator. For example, user id "42" gives
            // "42triggered_finderror_feedbacks.json" inside FindErrorCache.
            FilePath = Path.Combine(UnityEngine.Application.persistentDataPath, "FindErrorCache",apProxy.UserId+"triggered_finderror_feedbacks.json");
            if (File.Exists(FilePath))
            {
                try
                {
                    string json = File.ReadAllText(FilePath);
                    var jsonObj = JsonMapper.ToObject(json);
                    if (jsonObj.ContainsKey("ids") && jsonObj["ids"].IsArray)
                    {
                        for (int i = 0; i < jsonObj["ids"].Count; i++)
                        {
                            // Each entry is trimmed and blank entries are skipped. The HashSet
                            // also drops duplicate ids found in the file.
                            string id = jsonObj["ids"][i].ToString().Trim();
                            if (!string.IsNullOrEmpty(id))
                            {
                                _triggeredIds.Add(id); // 加载到内存，后续O(1)判断
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // On a read or parse error, the set keeps whatever was loaded before the
                    // exception. Because the set is no longer null, Init will not retry the load.
                    Debug.LogError($"[FeedbackHistoryManager] Load failed: {e}");
                }
            }
        }

        public static bool IsTriggered(string id)
        {
            if(_triggeredIds==null) Init();
            return _triggeredIds.Contains(id);
        }

        // 保存触发记录（同步内存，避免后续重复触发）
        public static void SaveTriggeredId(string id)
        {
            if(_triggeredIds==null) Init();
           
            // The file is written only for a new id, so calling this again with the same id causes
            // no disk write.
            if (!_triggeredIds.Contains(id))
            {
                _triggeredIds.Add(id);
                SaveToFile();
            }
        }

        private static void SaveToFile()
        {
            try
            {
                JsonData jsonData = new JsonData();
                JsonData idList = new JsonData();
                idList.SetJsonType(JsonType.Array);
                foreach (string id in _triggeredIds) 
                {
                    idList.Add(id);
                }
                jsonData["ids"] = idList;
                
                string json = LitJson.JsonMapper.ToJson(jsonData);
                Debug.Log($"[FeedbackHistoryManager] 待保存JSON: {json}"); // 日志检查数组内容
                
                // The directory is created on first save, because File.WriteAllText does not
                // create missing directories.
                if(!Directory.Exists(fileDirPath)) Directory.CreateDirectory(fileDirPath);
                File.WriteAllText(FilePath, json);
            }
            catch (Exception e)
            {
                Debug.LogError($"[FeedbackHistoryManager] Save failed: {e}");
            }
        }
        
        [Serializable]private class JsonWrapper { public List<string> ids; }
    }
}
