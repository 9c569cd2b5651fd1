/*
 * Only reacts when the app was launched with a PrepareCourseArgument. If the learning proxy's
 * current node is in that argument's skip list, IDE_QUIT is sent immediately with true so the node
 * is skipped; otherwise nothing happens.
 */
using PureMVC.Interfaces;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using static VeryFS.Framework.Runtime.UIModule;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 编程P/BCI课堂
    /// 课堂ide准备好之后进入
    /// </summary>
    public class IDEReadyCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private void ExecuteAsync(INotification notification)
        {
            var mainProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var curArgument = AppModule.LaunchArgument as PrepareCourseArgument;
            // Any other launch argument type yields null here, so those launches never skip a
            // node.
            if (curArgument != null)
            {
                if (curArgument.data.skipNodes.Contains(mainProxy.LearningProxy.CurrentNodeId))
                {
                    // skip
                    VeryFacade.Instance.SendNotificationImmediately("IDE_QUIT", true);
                }
            }
        }
        
    }
}
