/*
 * Defines the string keys for the toolbar buttons and a one-time setup routine for views. Each key
 * is stored as a button's data and sent as the body of ON_TOOLBAR_MENU_ACTION, so handlers compare
 * that body against these constants. RegisterMediators first points the shared video-player view
 * names at their Creation3D views, then registers the mediator factories.
 */
using FairyGUI;
using Hetu.IDE;
using Hetu.IDE.UI;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public static class CreationConsts
    {
        /// <summary>
        /// Each value is the same as its constant's name, so a logged or compared notification body
        /// reads the same as the constant.
        /// </summary>
        public const string TOOLBAR_BUTTON_SHOWMENU = "TOOLBAR_BUTTON_SHOWMENU";
        public const string TOOLBAR_BUTTON_RESET = "TOOLBAR_BUTTON_RESET";
        public const string TOOLBAR_BUTTON_SAVE = "TOOLBAR_BUTTON_SAVE";
        public const string TOOLBAR_BUTTON_UPLOAD = "TOOLBAR_BUTTON_UPLOAD";
        public const string TOOLBAR_BUTTON_QUIT = "TOOLBAR_BUTTON_QUIT";

        public static void RegisterMediators()
        {
            // These assignments change global view names, so they take effect only for player
            // views opened after this method runs.
            Hetu.IDE.UI.ViewName.PopupFullscreenVideoPlayer = "PopupFullscreenVideoPlayer.Creation3D";
            Hetu.IDE.UI.ViewName.PopupWindowedVideoPlayer = "PopupWindowedVideoPlayer.Creation3D";

            HotViewName.RegisterMediatorFactory<PopupFullscreenPlayer>(false);
            HotViewName.RegisterMediatorFactory<PopupWindowedPlayer>(false);
            HotViewName.RegisterMediatorFactory<PopupCreationMainFrameworkMediator>(false);
            HotViewName.RegisterMediatorFactory<CreationFrameworkExtendMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupCreationCorrectionMediator>(false);
            HotViewName.RegisterMediatorFactory<ProjectSettingsHotfixMediator>(false);
            HotViewName.RegisterMediatorFactory<PropertyPanelMediator>(false);
        }
    }
}
