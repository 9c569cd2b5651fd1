/*
 * Builds a grid of scene-jump buttons from the current course's node chain. OnRegister starts at
 * the start node's first child and follows each node's first child, adding one pooled list item
 * per node. It stops at an End node or at a node with no children, and that final node gets no
 * item. InitItem fills each item from its node and wires the click: an unlocked scene sets the
 * window result and closes, and a locked scene shows a hint. The mediator lists no notification
 * interests.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Player.Config;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupSceneMenu.Main", 0)]
    public class PopupSceneMenuMediator : VeryMediator
    {
        private static readonly string[] notificationInterests = new string[] { };
        private CourseProxy mProxy;
        private GList sceneJumperGList;

        public override string MediatorName => "PopupSceneMenuMediator";
        PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            sceneJumperGList = Window.contentPane.GetChild("sceneJumpers").asList;
        }

        public override void OnRegister(object[] args)
        {
            mProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // Returns items from an earlier opening to the pool so the list is rebuilt from
            // scratch each time the popup is registered.
            sceneJumperGList.RemoveChildrenToPool();

            CourseNode node = mProxy.Player.Course.startNode;
            int column = 1;

            if (node.children.Count <= 0)
                return;

            CourseNode nextNode = node.children[0];
            GObject lastItem = null;
            while(nextNode.nodeType != CourseNode.Type.End && nextNode.children.Count > 0)
            {
                lastItem = sceneJumperGList.AddItemFromPool();
                InitItem(nextNode, lastItem);
                nextNode = nextNode.children[0];
                // Every item except the last in a row gets the arrow. With columnCount 3, items 1
                // and 2 get the arrow, item 3 resets the column, and items 4 and 5 get it again.
                if (column == sceneJumperGList.columnCount)
                {
                    column = 1;
                }
                else
                {
                    lastItem.asCom.GetController("showArrow").SetSelectedPage("true");
                    column++;
                }
            }

            // The final item gets the arrow whatever its column. It is null only if the loop never
            // ran.
            lastItem?.asCom.GetController("showArrow").SetSelectedPage("true");
        }

        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }

        private void InitItem(CourseNode data, GObject obj)
        {
            int sceneId = data.sceneId;
            // The scene id is stored on the item and also captured by the click lambdas below.
            obj.data = sceneId;

            if (data.nodeName != null)
                obj.asCom.GetChild("title").text = data.nodeName;
            else
                obj.asCom.GetChild("title").visible = false;
            
            if(data.sceneIcon != null && obj.asCom.GetChild("icon") != null)
            {
                GObject icon = obj.asCom.GetChild("icon");
                icon.asLoader.url = data.sceneIcon.GetResourcePath();
            }

            if(mProxy.Player.Course.GetScene(sceneId).isUnlocked)
            {
                obj.asButton.grayed = false;
                obj.asButton.onClick.Set(() =>
                {
                    Window.result = sceneId;
                    Window.Hide();
                });
            }
            else
            {
                obj.asButton.grayed = true;
                obj.asButton.onClick.Set(() =>
                {
                    Facade.ShowHint(I18NEx.Str("LevelLocked"));
                });
            }

            // The page name comes from bool.ToString, so it is "True" or "False", unlike the
            // lowercase "true" used for showArrow.
            obj.asCom.GetController("isNowScene").SetSelectedPage((mProxy.Player.Course.currentSceneId == sceneId).ToString());
        }
    }
}
