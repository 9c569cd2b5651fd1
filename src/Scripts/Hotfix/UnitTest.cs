/*
 * Debug hooks driven by the app update loop; StartUp adds the handler and Shutdown removes it.
 * Pressing J toggles a loop that queues a homepage banner task at the end of every frame. Pressing
 * K logs GetConstrainedString results for a width limit of 20.
 */
using FairyGUI;
using Scripts.Application;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using ZenFulcrum.EmbeddedBrowser;

namespace Scripts.Hotfix
{
    public static class UnitTest
    {
        static bool loopTaskRunning = false;
        public static void StartUp()
        {
            AppModule.onUpdate += OnUpdate;
        }

        public static void Shutdown()
        {
            AppModule.onUpdate -= OnUpdate;
        }

        static void OnUpdate(){
            if (Input.GetKeyDown(KeyCode.J))
            {
                loopTaskRunning = !loopTaskRunning;
                if (loopTaskRunning)
                {
                    // The loop checks the flag before each enqueue, so pressing J again ends it
                    // after the current frame's wait.
                    LoopTask();
                }
            }
            else if (Input.GetKeyDown(KeyCode.K))
            {
                int length = 20;
                string text = UniversalUtils.GetConstrainedString("我是谁", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
                text = UniversalUtils.GetConstrainedString("我是谁我是谁我是谁", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
                // Twelve wide characters weigh 24 and the first ten reach 20, so this logs those
                // ten followed by "...". The two shorter strings above weigh 6 and 18 and come
                // back unchanged.
                text = UniversalUtils.GetConstrainedString("我是谁我是谁我是谁我是谁", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
                text = UniversalUtils.GetConstrainedString("abc我", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
                text = UniversalUtils.GetConstrainedString("abc我是谁我是谁我是谁", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
                text = UniversalUtils.GetConstrainedString("我是谁我是谁我是谁abcd", length);
                UnityEngine.Debug.Log("[Test]str=" + text);
            }
        }

        static object context = new object();
        static async void LoopTask()
        {
            while (loopTaskRunning)
            {
                // Every task is given the same static context object.
                ViewTaskQueue.Instance.Add(new HomepageBannerTask(context), true);
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
            }
        }
    }
}
