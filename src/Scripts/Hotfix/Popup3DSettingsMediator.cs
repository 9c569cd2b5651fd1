/*
 * Edits a copy of the 3D creation quality settings through a popup's FairyGUI controllers and
 * applies that copy when the mediator is removed. OnCreate fetches the controllers and binds their
 * change handlers. OnRegister clones the current settings from the CreationQualitySettings
 * singleton and pushes them into the controllers, and each handler writes the chosen index back
 * into the clone. OnRemove logs both versions when IsImportantDiff reports a difference, then
 * hands the clone to the singleton. OnCreate must run before OnRegister, because OnRegister uses
 * the controllers that OnCreate fetches.
 */
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using Hetu.IDE;

namespace Scripts.Hotfix
{
    [View("Popup3DSettingsView.Main", (int)ViewType.Popup)]
    public class Popup3DSettingsMediator : VeryMediator
    {
        private GComponent mainView;

        Controller qualityCtrl;
        Controller outlineCtrl;
        Controller fpsCtrl;
        Controller debugFpsCtrl;
        Controller debugMemCtrl;
        Controller mobileCtrl;
        Controller antialiasingCtrl;
        /// <summary>
        /// Working copy of the settings. Edits land here and reach the singleton only in OnRemove.
        /// </summary>
        CreationQualitySetting editSetting;


        public override string MediatorName
        {
            get { return "Popup3DSettingsMediator"; }
        }

        private Window window
        {
            get { return this.ViewComponent as PopupWindow; }
        }

        public override void OnCreate()
        {
            var popupWindow = this.ViewComponent as PopupWindow;
            if (popupWindow != null)
            {
                popupWindow.onShowAnimation = (PopupWindow win) =>
                {
                };
            }

            this.ViewComponent.MakeFullScreen();

            mainView = this.ViewComponent.GetChildAt(0).asCom;
            var btnClose = this.mainView.GetChild("btn_back").asButton;
            // The back button only hides the window. The frame's close button below first sends
            // CLOSESETTINGS synchronously and then hides.
            btnClose.onClick.Set(() => window.Hide());

            mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Facade.SendNotificationImmediately("CLOSESETTINGS");
                window.Hide();
            });

            qualityCtrl = mainView.GetController("quality");
            outlineCtrl = mainView.GetController("outline");
            fpsCtrl = mainView.GetController("fps");
            debugFpsCtrl = mainView.GetController("debugfps");
            debugMemCtrl = mainView.GetController("debugmem");
            mobileCtrl = mainView.GetController("mobile");
            antialiasingCtrl = mainView.GetController("antialiasing");
            
            qualityCtrl.onChanged.Add(OnQualityChanged);
            outlineCtrl.onChanged.Add(OnOutlineChanged);
            fpsCtrl.onChanged.Add(OnFpsChanged);
            debugFpsCtrl.onChanged.Add(OnDebugFPSChanged);
            debugMemCtrl.onChanged.Add(OnDebugMemChanged);
            antialiasingCtrl.onChanged.Add(OnAntialiasingChanged);

            // mobile has no change handler. Its index only reflects the platform: 0 on mobile, 1
            // elsewhere.
            this.mobileCtrl.selectedIndex = UnityEngine.Application.isMobilePlatform ? 0 : 1;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Cloning keeps edits away from the live settings until OnRemove calls Set. Assigning
            // a controller's selectedIndex raises its onChanged when the index actually changes,
            // so the handlers bound in OnCreate may run during this method and write values back
            // into the clone.
            editSetting = MonoSingleton<CreationQualitySettings>.Instance.Current.Clone();
            qualityCtrl.selectedIndex = editSetting.Quality;
            outlineCtrl.selectedIndex = editSetting.EnableOutline ? 1 : 0;
            var fps = editSetting.Fps;
            // Only 30 maps to index 0, and any other rate shows as index 1. OnFpsChanged turns
            // index 1 into 60, so a stored 45 becomes 60 once the fps handler runs.
            switch (fps)
            {
                case 30:
                    fpsCtrl.selectedIndex = 0;
                    break;
                default:
                    fpsCtrl.selectedIndex = 1;
                    break;
            }

            // Sample counts map 2 to index 1 and 4 to index 2, and any other value, including 0,
            // shows as index 0. This runs after quality is set, so the stored value overrides any
            // clamping that OnQualityChanged just did.
            switch (editSetting.Antialiasing)
            {
                case 2:
                    antialiasingCtrl.selectedIndex = 1;
                    break;
                case 4:
                    antialiasingCtrl.selectedIndex = 2;
                    break;
                default:
                    antialiasingCtrl.selectedIndex = 0;
                    break;
            }

            // The debug toggles are the inverse of outline: index 0 means enabled.
            debugFpsCtrl.selectedIndex = editSetting.DebugFps ? 0 : 1;
            debugMemCtrl.selectedIndex = editSetting.DebugMem ? 0 : 1;
        }

        public override void OnRemove()
        {
            CreationQualitySetting last = MonoSingleton<CreationQualitySettings>.Instance.Current;
            // The log covers only differences that IsImportantDiff reports. The clone is applied
            // below in every case.
            if (this.editSetting.IsImportantDiff(last))
            {
                UnityEngine.Debug.Log($"[CreationQuality3D]Previous settings quality={last.Quality}, antialising={last.Antialiasing}"
                    + $", fps={last.Fps}, enableOutline={last.EnableOutline}, enableBloom={last.EnableBloom}"
                    + $", New settings quality ={editSetting.Quality}, antialising ={editSetting.Antialiasing}"
                    + $", fps={editSetting.Fps}, enableOutline={editSetting.EnableOutline}, enableBloom={editSetting.EnableBloom}");

            }
            MonoSingleton<CreationQualitySettings>.Instance.Set(this.editSetting);
            base.OnRemove();
        }

        private void OnQualityChanged()
        {
            editSetting.Quality = qualityCtrl.selectedIndex;
            // The quality index limits antialiasing. Quality 0 forces index 0, quality 1 lowers
            // index 2 (4 samples) to index 1 (2 samples), and higher qualities leave it alone.
            // Changing antialiasingCtrl raises OnAntialiasingChanged, which updates the clone.
            switch (editSetting.Quality)
            {
                case 0:
                    antialiasingCtrl.selectedIndex = 0;
                    break;
                case 1:
                    if (antialiasingCtrl.selectedIndex == 2)
                        antialiasingCtrl.selectedIndex = 1;
                    break;
                default:
                    break;
            }
        }

        private void OnOutlineChanged()
        {
            // Index 0 is off, and any higher index is on.
            editSetting.EnableOutline = outlineCtrl.selectedIndex > 0;
        }

        private void OnFpsChanged()
        {
            var index = fpsCtrl.selectedIndex;
            // Inverse of the OnRegister mapping: index 0 gives 30, and any other index gives 60.
            switch (index)
            {
                case 0:
                    editSetting.Fps = 30;
                    break;
                default:
                    editSetting.Fps = 60;
                    break;
            }
        }

        private void OnDebugFPSChanged()
        {
            var index = debugFpsCtrl.selectedIndex;
            editSetting.DebugFps = index == 0;
        }

        private void OnDebugMemChanged()
        {
            var index = debugMemCtrl.selectedIndex;
            editSetting.DebugMem = index == 0;
        }

        private void OnAntialiasingChanged()
        {
            // Index 1 gives 2 samples, index 2 gives 4, and anything else gives 0.
            switch (antialiasingCtrl.selectedIndex)
            {
                case 1:
                    editSetting.Antialiasing = 2;
                    break;
                case 2:
                    editSetting.Antialiasing = 4;
                    break;
                default:
                    editSetting.Antialiasing = 0;
                    break;
            }
        }
    }
}
