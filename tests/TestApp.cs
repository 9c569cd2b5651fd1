using System.Threading;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Hotfix.Tests
{
    /// <summary>The app and course proxies, registered as Entry.Initialize registers them.</summary>
    internal static class TestApp
    {
        public static AppProxy Register()
        {
            StartWebApi();
            var app = new AppProxy();
            VeryFacade.Instance.RegisterProxy(app);
            VeryFacade.Instance.RegisterProxy(new CourseProxy());
            return app;
        }

        /// <summary>WebAPI's first use starts the app's tracking loop, an async void that runs as long as the
        /// app does; it is started outside xunit's context, which would otherwise wait for it to end.</summary>
        private static void StartWebApi()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                _ = WebAPI.Instance;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
