/*
 * Reports a failed sb3 download: the notification body is the error message, which is added to the
 * common track properties and sent as an analytics event, then sent again through the web API's
 * U3D tracking and logged.
 */
using PureMVC.Interfaces;
using SensorsAnalytics;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class DownloadSb3FailedCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }


        async private void ExecuteAsync(INotification notification)
        {
            // A non-string body makes this cast throw inside an async void method, so nothing is
            // tracked.
            var param = (string)notification.Body;
            AppProxy _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> properties = _appProxy.BuildCommonTrackProperties();
            properties["downloadfailed_error_msg"] = param;
            SensorsDataAPI.Track("u3d_sb3downloadFailed", properties);
            WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_sb3downloadFailed", param));
            Debug.Log("DownloadSb3FailedCommand param=" + param);
        }
    }
}
