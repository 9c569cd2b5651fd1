/*
 * Builds the shared part of a settings popup: it wires a cache-clearing button, a button that
 * wipes all PlayerPrefs, an optional play-settings button and an optional version label inside the
 * view's first child. Subclasses call OnCreate through base and add their own controls. Clearing
 * the cache sets a PlayerPrefs flag, deletes a fixed set of folders under the persistent data
 * path, shows a hint and resets a static flag on EnterMortonUnitV2Command. Escape-key handling
 * lives here, but this class subscribes to no notifications itself, so it only runs for subclasses
 * that list ESCAPEKEYDOWN and call base.HandleNotification.
 */
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public abstract class PopupBaseSettingsMediator: VeryMediator
    {
        /// <summary>
        /// Key of a PlayerPrefs int set to 1 both when the cache is cleared here and when the
        /// derived settings mediator logs out.
        /// </summary>
        public const string ISNEEDDESTROYIDE = "ISNEEDDESTROYIDE";

        /// <summary>
        /// Empty, so this class registers for nothing on its own; a subclass returns its own list
        /// to receive notifications.
        /// </summary>
        private static readonly string[] notificationInterests = new string[0];

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            // When a subclass calls this from its own handler, the ESCAPEKEYDOWN case below runs
            // before the subclass's switch.
            base.HandleNotification(notification);
            HotLog.Trace("{0}.HandleNotification({1})", this.MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "ESCAPEKEYDOWN":
                    VeryFS.Framework.Runtime.Utils.ShowExitApp();
                    break;
            }
        }

        public override void OnCreate()
        {
            // The controls sit inside the first child of the view component, not on the view
            // itself.
            GComponent view = this.ViewComponent.GetChildAt(0).asCom;

            // 清理缓存
            GButton clearCache = view.GetChild("btn_clearCache").asButton;
            clearCache.onClick.Set(OnButtonClearCache);

            Controller testVisible = view.GetController("testVisible");
            // The controller page is picked by name, so the view must define pages named "true"
            // and "false".
            testVisible.SetSelectedPage(AppDefines.IsTesting ? "true" : "false");
            view.GetChild("btn_clearPrefs").asButton.onClick.Add(() =>
            {
                // DeleteAll removes every key, including ISNEEDDESTROYIDE and the video and
                // full-screen settings the derived mediator reads back with defaults.
                PlayerPrefs.DeleteAll();
                PlayerPrefs.Save();
                Debug.Log("PlayerPrefs Cleared!");
                Facade.ShowHint("cleared!");
            });

            // 播放设置
            view.GetChild("btn_playsettings")?.asButton.onClick?.Set(() => Facade.ShowWindowAsync("PopupPlayerSetting.Main"));
            // The null-conditional operators let a view without these children skip this wiring
            // instead of throwing.
            var textVersion = view.GetChild("version")?.asTextField;
            if(textVersion != null)
            {
                Debug.Log("AppModule.GetVersionString() " + AppModule.GetVersionString());
                textVersion.SetVar("version", AppModule.GetVersionString()).FlushVars();
            }
        }

        private void OnButtonClearCache()
        {
            // The flag is written before any folder is deleted, so it is set even if a deletion
            // throws partway through.
            PlayerPrefs.SetInt(ISNEEDDESTROYIDE, 1);
            // Two entries are bundle subfolders under ResourceModule.BundlesPathRelative; the rest
            // are plain names, and all are appended to the persistent data path below.
            var bundlecourse = ResourceModule.BundlesPathRelative + "course";
            var bundlecreative = ResourceModule.BundlesPathRelative + "creative";
            List<string> listRelativePath = new List<string>()
            {
                "appFiles",
                "appUploads",
                "webaudio",
                "webimage",
                "im",
                "ide3image",
                "CppWeb",
                "CppCache",
                "PythonWeb",
                "dynamic",
                bundlecourse,
                "python",
                "sb3Cache",
                "CppNewWeb",
                "CppNewCache",
                "PythonCache",
                "cloudstorage",
                bundlecreative,
                "ReadCode",
                "questions",
                "FindErrorCache",
                "userdata"
            };
            foreach (var item in listRelativePath)
            {
                string dir = ResourceModule.PersistentDataPath + item;
                // Directory.Delete runs only when DeleteDirectory reports success, and it removes
                // the directory itself.
                bool isSuccess = UtilityHelper.DeleteDirectory(dir, "");
                if (isSuccess)
                    System.IO.Directory.Delete(dir);
            }
            Facade.ShowHint("清理成功");
            // This reset happens only after the loop finishes without an exception and the hint
            // has been shown.
            EnterMortonUnitV2Command.isJsCodeUpdated = false;
        }
    }
}
