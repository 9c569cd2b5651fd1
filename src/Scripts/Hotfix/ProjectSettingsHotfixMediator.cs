/*
 * Extends the project settings popup. OnCreate wires the add-package button. OnRegister builds a
 * SpriteProject from the running project's assets, and a click opens the asset library window with
 * that SpriteProject.
 */
using UnityEngine;
using FairyGUI;

using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

using Hetu;
using Hetu.IDE;

namespace Scripts.Hotfix
{
    [View("PopupProjectSettings.Hetu", 0)]
    public class ProjectSettingsHotfixMediator : VeryMediator
    {
        public override string MediatorName => "ProjectSettingsHotfixMediator";

        #region Public Properties
        private PopupWindow Window => ViewComponent as PopupWindow;
        #endregion

        private SpriteProject mSpriteProject;

        public override void OnCreate()
        {
            this.Window.contentPane.AddListener("btnAddUIPackage", OnAddUIPackageButtonClicked);
        }

        public override void OnRegister(object[] args)
        {
            var project = MonoSingleton<ProjectRunner>.Instance.Project;
            this.mSpriteProject = new SpriteProject(project.assets);
        }

        private void OnAddUIPackageButtonClicked()
        {
            // mSpriteProject is set only in OnRegister, so a click before registration would pass
            // null.
            this.Facade.ShowWindowAsync("PopupAssetLibrary.Hetu", new object[] { 10, this.mSpriteProject }, true);
        }
    }
}
