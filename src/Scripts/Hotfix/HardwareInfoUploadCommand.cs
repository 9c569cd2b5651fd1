/*
 * Forwards a hardware info report from a notification to CourseProxy's learning proxy, logging and
 * dropping input that is too short or holds the wrong element types.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 硬件信息上报
    /// </summary>
    public class HardwareInfoUploadCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            var param = notification.Body as object[];
            // Needs at least five elements; any extra elements are ignored.
            if (param == null || param.Length < 5)
            {
                UnityEngine.Debug.LogFormat("devlin--- upload info is not enough: {0}", param?.ToJsonString()??"null");
                return;
            }
            var courseProxy = (CourseProxy)Facade.RetrieveProxy(nameof(CourseProxy));
            try
            {
                // Three strings via ToString, a boxed long and a string list are passed on. A null
                // element or a non-long fourth element throws and is only logged, while a fifth
                // element of another type becomes null.
                courseProxy.LearningProxy?.ReportHardwareInfo(param[0].ToString(), param[1].ToString(), param[2].ToString(), (long)param[3], param[4] as List<string>);
            }
            catch (Exception) 
            {
                UnityEngine.Debug.LogFormat("devlin--- upload info is not legit: {0}", param.ToJsonString());
            }
        }
    }
}
