/*
 * Connects IDE notifications to a PropertyPanel held in the "modulePropertyPanel" child of the
 * main view. OnCreate builds the panel, and OnRegister fetches the scene component and hides the
 * module. HandleNotification toggles the module on an open request, rebuilds it for the current
 * sprite while it is visible, and clears it when the shown sprite is deleted.
 */
using FairyGUI;
using Hetu.IDE;
using PureMVC.Interfaces;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupMainFramework.Hetu")]
    public class PropertyPanelMediator : VeryMediator
    {
        public override string MediatorName => "PropertyPanelMediator";
        PropertyPanel mPanel;
        GComponent mModule;
        SceneComponent mSceneComponent;

        static readonly string[] notificationInterests = new string[] {
        "Hetu.IDE.SceneObjectSelected",
        "Hetu.IDE.ObjectDeleted",
        "Hetu.IDE.OpenExtendProperties",
        };
        public override void OnCreate()
        {
            mModule = this.ViewComponent.GetChild("modulePropertyPanel").asCom;
            mPanel = new PropertyPanel(mModule);
        }
        public override void OnRegister(object[] args)
        {
            mSceneComponent = Object.context.global.GetComponent<SceneComponent>();
            mModule.visible = false;
        }
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "Hetu.IDE.SceneObjectSelected":
                    {
                        var sprite = (Sprite)notification.Body;
                        // Selecting a sprite never opens the panel. It stays open only if it was
                        // already visible and the new sprite has extended properties, and
                        // otherwise it closes.
                        mModule.visible = mModule.visible && sprite.ExtendProperties.Length > 0;
                        if (mModule.visible)
                        {
                            // The panel shows the scene component's current sprite, not the
                            // notification body.
                            mPanel.SetSprite(mSceneComponent.currentSprite);
                        }
                        break;
                    }
                case "Hetu.IDE.ObjectDeleted":
                    {
                        var sprite = (Sprite)notification.Body;
                        mPanel.ClearSprite(sprite);
                        break;
                    }
                case "Hetu.IDE.OpenExtendProperties":
                    {
                        // Each open request toggles visibility, so a second request closes the
                        // panel.
                        mModule.visible = !mModule.visible;
                        if (mModule.visible)
                        {
                            var body = notification.Body as GObject;
                            // The module is placed as a popup next to the GObject passed as the
                            // body.
                            mModule.xy = GRoot.inst.GetPoupPosition(mModule, body);
                            mPanel.SetSprite(mSceneComponent.currentSprite);
                        }
                        break;
                    }
            }
        }
    }
}
