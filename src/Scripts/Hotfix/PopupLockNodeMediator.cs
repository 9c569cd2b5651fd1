/*
 * Shows a full-screen popup that covers its content pane with transparent graphs everywhere except
 * a set of holes, and adds transparent click areas that run registered callbacks. Other code fills
 * two static registries keyed by view name (hole rectangles or objects, and click actions).
 * UpdateMasks then builds the graphs from the most recently added entry of each registry. Exit and
 * menu buttons run only the newest handler subscribed to the static actions, and are shown only
 * when a handler exists. Once on stage, the mediator listens to UIPopup.OnPopupShow to restack
 * itself against other popups. It hides when the EVT_CLOSE_LOCK_NODE_VIEW notification arrives.
 */
using FairyGUI;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Groups ClickAction entries under a view name; the mediator keeps one per view and uses only
    /// the last one in its registry.
    /// </summary>
    public class ViewClickActions
    {
        public string viewName;
        public List<ClickAction> clickActions = new List<ClickAction>();

        /// <summary>
        /// The constructor stores the caller's list itself, so entries added here are also seen by
        /// whoever passed that list in.
        /// </summary>
        public void AddClickAction(Rect rect, Action action)
        {
            clickActions.Add(new ClickAction(rect, action));
        }

        public ViewClickActions(string viewName, List<ClickAction> clickActions)
        {
            this.viewName = viewName;
            this.clickActions = clickActions;
        }
    }

    [View("PopupLockNode.Main", default(CameraTypes))]
    public class PopupLockNodeMediator : VeryMediator
    {
        /// <summary>
        /// An entry holds either explicit hole rectangles or objects; when objects is non-empty,
        /// UpdateMasks rebuilds holes from the objects' current bounds.
        /// </summary>
        public class ViewHoles
        {
            public List<Rect> holes = new List<Rect>();
            public List<GObject> objects = new List<GObject>();

            public string viewName;
            public ViewHoles(string viewName, List<Rect> holes)
            {
                this.viewName = viewName;
                this.holes = holes;
            }

            public ViewHoles(string viewName, List<GObject> objs)
            {
                this.viewName = viewName;
                objects = objs;
            }
        }

        /// <summary>
        /// Both lists hold children of contentPane: _gGraphs for the masks, _clickGraphs for the
        /// click areas. Each list is disposed when the graphs are rebuilt or the mediator is
        /// removed.
        /// </summary>
        private List<GGraph> _gGraphs = new List<GGraph>();
        private List<GGraph> _clickGraphs = new List<GGraph>();
        public static readonly string NAME = "PopupLockNodeMediator";

        /// <summary>
        /// Static, so registrations persist across mediator instances and may be made before the
        /// view exists.
        /// </summary>
        private static List<ViewHoles> sClickAreas = new List<ViewHoles>();
        private static List<ViewClickActions> sClickActions = new List<ViewClickActions>();

        /// <summary>
        /// True from OnRegister until OnRemove.
        /// </summary>
        public static bool IsVisible = false;
        GButton _btnExit;
        GButton _btnMenu;

        /// <summary>
        /// Only the most recently subscribed delegate runs on click.
        /// </summary>
        public static System.Action clickExitAction;
        public static System.Action clickMenuAction;

        public override string MediatorName => NAME;
        PopupWindow Window => ViewComponent as PopupWindow;

        private static readonly string[] notificationInterests = new[]
        {
            "EVT_CLOSE_LOCK_NODE_VIEW",
        };

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) =>
            {

            };
            ViewComponent.MakeFullScreen();
            Window.bringToFontOnClick = false;
            Window.LinkButtonResult("btnClose", 0);

            _btnExit = Window.contentPane.GetChild("btnExit").asButton;
            _btnMenu = Window.contentPane.GetChild("btnMenu").asButton;

            _btnExit.onClick.Add(() =>
            {
                // GetInvocationList is in subscription order, so with handlers A then B only B
                // runs.
                var actions = clickExitAction?.GetInvocationList();
                if (actions != null && actions.Length > 0)
                {
                    var lastAction = actions[actions.Length - 1] as System.Action;
                    lastAction.Invoke();
                }
            });
            _btnMenu.onClick.Add(() =>
            {
                var actions = clickMenuAction?.GetInvocationList();
                if (actions != null && actions.Length > 0)
                {
                    var lastAction = actions[actions.Length - 1] as System.Action;
                    lastAction.Invoke();
                }
            });
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            IsVisible = true;

            // Hot fix exit button and menu button visible issue
            Window.onAddedToStage.Add(OnAddedToStage);
            // The buttons are hidden, the masks are rebuilt, and then each button is shown again.
            // A button stays hidden when its action is null, because the null-conditional yields
            // null and null > 0 is false.
            _btnExit.visible = false;
            _btnMenu.visible = false;
            UpdateMasks();
            _btnExit.visible = clickExitAction?.GetInvocationList().Length > 0;
            _btnMenu.visible = clickMenuAction?.GetInvocationList().Length > 0;
        }

        public void UpdateMasks()
        {
            RemoveMasks();
            RemoveClickGraphs();
            // Reads the newest entry, so AddClickAreas must have registered at least one view
            // before this runs.
            var current = sClickAreas[sClickAreas.Count - 1];
            if (current.objects.Count > 0)
            {
                // Recomputed on every call from each object's global position and scaled size,
                // converted into contentPane-local coordinates.
                current.holes.Clear();
                foreach (var obj in current.objects)
                {
                    Vector2 pos = obj.LocalToGlobal(Vector2.zero);
                    Vector2 size = obj.GetScaledSize();
                    GComponent contentPane = Window.contentPane;
                    pos = contentPane.GlobalToLocal(pos);
                    current.holes.Add(new Rect(pos.x, pos.y, size.x, size.y));
                }
            }
            CreateMasks(current.holes);

            if (sClickActions.Count > 0)
            {
                var actionsInfo = sClickActions[sClickActions.Count - 1];
                foreach (var action in actionsInfo.clickActions)
                {
                    // The action rectangle is treated as global and converted into
                    // contentPane-local coordinates.
                    Rect gRect = Window.contentPane.GlobalToLocal(action.rect);
                    GGraph clickGraph = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                    // Index 0 puts the area below the pane's existing children, so the buttons
                    // stay on top of it.
                    Window.contentPane.AddChildAt(clickGraph, 0);
                    clickGraph.SetXY(gRect.x, gRect.y);
                    clickGraph.SetSize(gRect.width, gRect.height);
                    Color col = Color.green;
                    // Alpha 0 draws an invisible fill that still gives the graph a clickable
                    // shape.
                    col.a = 0;
                    clickGraph.shape.DrawRect(0, Color.clear, col);
                    clickGraph.onClick.Add(() =>
                    {
                        action.action?.Invoke();
                    });
                    _clickGraphs.Add(clickGraph);
                }
            }
        }

        private void RemoveMasks()
        {
            foreach (var mask in _gGraphs)
            {
                mask.Dispose();
            }
            _gGraphs.Clear();
        }

        private void RemoveClickGraphs()
        {
            foreach (var gGraph in _clickGraphs)
            {
                gGraph.Dispose();
            }
            _clickGraphs.Clear();
        }
        /// <summary>
        /// Subscribes to popup shows only after the window is on stage. It then raises the
        /// scratch-jump and loading popups, the "exit" message box and the lock screen, in that
        /// order. Each call raises a window above the previous one, so the lock screen ends up on
        /// top when it is present.
        /// </summary>
        private void OnAddedToStage()
        {
            UIPopup.OnPopupShow += HandlePopupShow;
            var popupLoadingMediator = Facade.RetrieveMediator(nameof(PopupScratchJumpSceneMediator)) as PopupScratchJumpSceneMediator;
            if (popupLoadingMediator != null)
            {
                popupLoadingMediator.Window.BringToFront();
            }
            var popupLoadingScreen = Facade.RetrieveMediator(nameof(PopupLoadingMediator)) as PopupLoadingMediator;
            if (popupLoadingScreen != null)
            {
                popupLoadingScreen.Window.BringToFront();
            }
            var msgBox = UIMsgBox.msgBoxInstance;
            if (msgBox != null && msgBox.data is string msgValue && msgValue == "exit")
            {
                UIMsgBox.WindowInstance.BringToFront();
            }
            var lockScreen = Facade.RetrieveMediator(PopupLockScreenMediator.NAME) as PopupLockScreenMediator;
            if (lockScreen != null)
            {
                lockScreen.Window.BringToFront();
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            IsVisible = false;
            // Undoes the stage and popup subscriptions, so a removed mediator no longer restacks
            // windows.
            Window.onAddedToStage.Remove(OnAddedToStage);
            UIPopup.OnPopupShow -= HandlePopupShow;

            RemoveMasks();
            RemoveClickGraphs();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_CLOSE_LOCK_NODE_VIEW":
                    Window.Hide();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A message box whose data is "exit" is raised above everything. Any other popup, except
        /// the lock screen or the scratch-jump scene, makes this window raise itself again. That
        /// only happens while the window is parented directly to GRoot.
        /// </summary>
        private void HandlePopupShow(UIPopup popup, bool isShow)
        {

            // when show, we should bring ourselves to top
            if (isShow)
            {
                UIMsgBox currentMsgBox = popup as UIMsgBox;
                if (currentMsgBox != null)
                {
                    if (currentMsgBox != null && currentMsgBox.data is string value && value == "exit")
                    {
                        FairyGUI.GRoot.inst.BringToFront(popup.Window);
                    }
                }
                else
                {
                    bool isLockScreen = (popup.Name == PopupLockScreenMediator.ViewName);
                    bool isLoading = (popup.Name == "PopupScratchJumpScene");

                    if (ViewComponent.parent == GRoot.inst)
                    {
                        if (!isLockScreen && !isLoading)
                        {
                            Window.modal = true;
                            Window.BringToFront();
                            Window.modal = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// splitting holes rect from window's rect
        /// </summary>
        /// <param name="holes"></param>
        private void CreateMasks(List<Rect> holes)
        {
            foreach (var mask in _gGraphs)
            {
                mask.Dispose();
            }

            // The full area is the pane's position and size; the holes are cut out of it.
            GComponent contentPane = Window.contentPane;
            Rect rect = new Rect(contentPane.x, contentPane.y, contentPane.width, contentPane.height);

            // Each rectangle returned by the split becomes one transparent mask graph placed below
            // the pane's children.
            List<Rect> rects = UIUtil.SplitRectWithHoles(rect, holes);

            foreach (var subRect in rects)
            {
                GGraph mask = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
                contentPane.AddChildAt(mask, 0);

                mask.SetXY(subRect.x, subRect.y);
                mask.SetSize(subRect.width, subRect.height);
                Color col = Color.red;
                col.a = 0;
                mask.shape.DrawRect(0, Color.clear, col);
                _gGraphs.Add(mask);
            }
        }

        /// <summary>
        /// If the view is already registered, its holes are replaced in place and its list position
        /// stays the same, so it does not become the newest entry. An entry created with objects
        /// keeps those objects, and UpdateMasks prefers them. Null or empty input is ignored.
        /// </summary>
        public static void AddClickAreas(string viewName, List<Rect> areas)
        {
            if (string.IsNullOrEmpty(viewName) || areas == null)
            {
                return;
            }

            foreach (var item in sClickAreas)
            {
                if (item.viewName == viewName)
                {
                    item.holes = areas;
                    return;
                }
            }

            sClickAreas.Add(new ViewHoles(viewName, areas));
        }

        /// <summary>
        /// Removes the first entry matching the view name; does nothing when there is no match.
        /// </summary>
        public static void RemoveClickAreas(string viewName)
        {
            if (string.IsNullOrEmpty(viewName))
            {
                return;
            }

            // index counts the entries visited, and hasIndex tells a match apart from reaching the
            // end of the list.
            int index = -1;
            bool hasIndex = false;
            foreach (var item in sClickAreas)
            {
                index++;
                if (item.viewName == viewName)
                {
                    hasIndex = true;
                    break;
                }
            }

            if (hasIndex && index >= 0)
                sClickAreas.RemoveAt(index);
        }

        /// <summary>
        /// Object-based variant: holes are computed later from these objects' bounds, and an
        /// existing entry gets its objects replaced in place.
        /// </summary>
        public static void AddClickAreas(string viewName, List<GObject> gObjects)
        {
            if (string.IsNullOrEmpty(viewName) || gObjects == null)
            {
                return;
            }

            foreach (var item in sClickAreas)
            {
                if (item.viewName == viewName)
                {
                    item.objects = gObjects;
                    return;
                }
            }

            sClickAreas.Add(new ViewHoles(viewName, gObjects));
        }

        /// <summary>
        /// An existing view gets its action list replaced without moving; otherwise a new entry is
        /// appended and becomes the one UpdateMasks uses.
        /// </summary>
        public static void AddViewClickActions(string viewName, List<ClickAction> clickActions)
        {
            foreach (var item in sClickActions)
            {
                if (item.viewName == viewName)
                {
                    item.clickActions = clickActions;
                    return;
                }
            }
            sClickActions.Add(new ViewClickActions(viewName, clickActions));
        }
        /// <summary>
        /// Removes the first matching entry, using the same scan as RemoveClickAreas.
        /// </summary>
        public static void RemoveClickActions(string viewName)
        {
            if (string.IsNullOrEmpty(viewName))
            {
                return;
            }

            int index = -1;
            bool hasIndex = false;
            foreach (var item in sClickActions)
            {
                index++;
                if (item.viewName == viewName)
                {
                    hasIndex = true;
                    break;
                }
            }

            if (hasIndex && index >= 0)
                sClickActions.RemoveAt(index);
        }

    }
}
