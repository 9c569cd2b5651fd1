using PureMVC.Interfaces;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;

namespace Commands
{
    /// <summary>
    /// Runs on <see cref="CommandName.Command_AfterInitializeScene"/>, which the app sends once a
    /// scene has been set up: it records which scene is now active.
    /// </summary>
    public class AfterInitializeSceneCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            Scene scene = SceneManager.GetActiveScene();
            HotLog.Debug("[AfterInitializeScene] scene {0} is initialized.", scene.name);
        }
    }
}
