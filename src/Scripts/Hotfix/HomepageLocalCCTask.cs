/*
 * Decides once per process whether C++ local compilation is enabled, setting
 * GlobalDefine.isEnableCppLocalCompilation only when every gate passes. The gates run in order: a
 * 64-bit OS, the service executable being present, not a low-memory device, an A/B test hit,
 * subject 21 being defined, and a courseList request whose subject-21 level frames contain a unit
 * listed in localCCUnitWhiteDic. The A/B, subject and unit-list exits stop the local service,
 * while the first three exits leave it as it is.
 */
using Scripts;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using System;
using VeryFS.Utilities.Log;
using System.Diagnostics;
using VeryFS.Utilities.Async;
using System.IO;
using UnityEngine;

namespace Scripts.Hotfix
{
    class HomepageLocalCCTask : ViewRequestTask
    {
        /// <summary>
        /// Set at the start of the first run rather than on success, so every later task returns at
        /// once whatever the first run decided.
        /// </summary>
        public static bool isSuccess = false;

        public HomepageLocalCCTask(object context) : base(context)
        {
        }

        protected override async FSTask OnStart()
        {
            if (isSuccess) return;

            isSuccess = true;

            // Cleared before any check, so each early return leaves the feature off.
            GlobalDefine.isEnableCppLocalCompilation = false;
            if (!Environment.Is64BitOperatingSystem)
            {
				UnityEngine.Debug.Log("[Local CC] Not 64 bit OS, skip.");
                return;
            }

            if (!File.Exists(LocalCCManager.Instance.ServiceExePath))
            {
                UnityEngine.Debug.Log($"[Local CC] Service exe not exist at path {LocalCCManager.Instance.ServiceExePath}, skip.");
                return;
            }

            if (DeviceInfo.LowMemoryDevice)
            {
                UnityEngine.Debug.Log($"[Local CC] Low-end device, skip.");
                return;
            }

            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool bCC = appProxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableCppLocalCompilation);
            if (!bCC)
            {
                UnityEngine.Debug.Log("[Local CC] not in ABTest, skip.");
                StopLocalCC();
                return;
            }

            var subjectDefine = SubjectsDefine.GetSubjectDefine(21);
            
            if (subjectDefine == null)
            {
                UnityEngine.Debug.Log("[Local CC] No cpp subject, skip.");
                StopLocalCC();
                return;
            }

            // The request body sends subjectIds and courseCategoryIds as JSON arrays: the single
            // subject id, plus every ccid of that subject.
            var subjectIdArray = new JsonData();
            subjectIdArray.SetJsonType(JsonType.Array);
            subjectIdArray.Add(subjectDefine.id);
            var ccIdsArray = new JsonData();
            ccIdsArray.SetJsonType(JsonType.Array);
            foreach (int ccId in subjectDefine.ccids)
            {
                ccIdsArray.Add(ccId);
            }

            JsonData jsonData = new JsonData
            {
                ["userId"] = appProxy.UserId,
                ["subjectIds"] = subjectIdArray,
                ["courseCategoryIds"] = ccIdsArray,
                ["appId"] = "u3d"
            };
            var res = await RequestAsync("/einstein-logic/v5/courseList", jsonData);
            // A nonzero error code or null data falls through to StopLocalCC below, just as when
            // no listed unit is found.
            if (res.errorCode == 0 && res.data != null)
            {
                var courseListModel = new NormalLessonFrameModel();
                courseListModel.FromJson(res.data);
                foreach (var item in courseListModel.levelFrames)
                {
                    if (item.subjectId != 21 || item.unitIds == null)
                    {
                        continue;
                    }

                    // The first whitelisted unit enables the feature, sends
                    // CMD_CPP_LOCAL_COMPILATION with false and returns, so the service is left
                    // running.
                    foreach (var unitId in item.unitIds)
                    {
                        if (CppCloudCompilationDef.localCCUnitWhiteDic.ContainsKey(unitId))
                        {
                            GlobalDefine.isEnableCppLocalCompilation = true;
                            VeryFacade.Instance.SendNotification("CMD_CPP_LOCAL_COMPILATION", false);
                            UnityEngine.Debug.Log("[Local CC] Enable local CC");
                            return;
                        }
                    }
                }
            }

            StopLocalCC();
            UnityEngine.Debug.Log("[Local CC] Not in unit list, skip.");
        }

        private void StopLocalCC() {
            LocalCCManager.Instance.StopService();
        }
    }
}
