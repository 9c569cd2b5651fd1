using SensorsAnalytics;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Start-up steps of <see cref="AppProxy"/> that stand apart from its data.</summary>
    public static class AppProxyHelper
    {
        /// <summary>Ties the analytics events that follow to the signed-in learner, if there is one.</summary>
        public static FSTask InitSensorsData()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy != null && appProxy.UserId > 0)
            {
                SensorsDataAPI.Login(appProxy.UserId.ToString());
            }
            return FSTask.CompletedTask;
        }
    }
}
