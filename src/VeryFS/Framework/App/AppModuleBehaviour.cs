using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The engine's hold on <see cref="AppModule"/>: its Update, LateUpdate, pause and quit
    /// messages drive the app's frame. Made by <see cref="AppModule.Initialize"/>.
    /// </summary>
    public class AppModuleBehaviour : MonoBehaviour
    {
        private void Update()
        {
            AppModule.Update();
        }

        private void LateUpdate()
        {
            AppModule.LateUpdate();
        }

        private void OnApplicationPause(bool paused)
        {
            AppModule.OnApplicationPause(paused);
        }

        private void OnApplicationQuit()
        {
            AppModule.OnApplicationQuit();
        }
    }
}
