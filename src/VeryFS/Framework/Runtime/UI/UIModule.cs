using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The UI side of the framework: FairyGUI packages, the view objects made from
    /// "Resource.Package" names (a Resource starting with "Popup" is a popup, one starting with
    /// "MsgBox" a message box), the shared message box, the modal wait, hints and the sub-window
    /// of the two-window mode.
    /// </summary>
    public static partial class UIModule
    {
        /// <summary>The view name of the shared message box.</summary>
        public const string MsgBoxViewName = "MsgBox.Common";

        /// <summary>Makes UI abilities such as progress popups.</summary>
        public static UIAbilityDisk Disk { get; } = new UIAbilityDisk();

        /// <summary>Whether the two-window mode (a sub-window beside the main one) is on.</summary>
        public static bool IsSubWindowMode { get; private set; }

        /// <summary>The root of the sub-window (null when the two-window mode is off).</summary>
        public static GComponent SubwindowRoot { get; private set; }

        /// <summary>The teacher's live screen in the sub-window (null if none).</summary>
        public static GObject SubwindowTeacherLiveScreen { get; private set; }

        private static GGraph _subWindowBackground;
        private static readonly HashSet<string> SubWindowPackages = new HashSet<string>();
        private static readonly HashSet<string> SubWindowViews = new HashSet<string>();

        /// <summary>Sets FairyGUI up for the app: every loader made from a package is a <see cref="CustomGLoader"/>.</summary>
        public static void Initialize()
        {
            UIObjectFactory.SetLoaderExtension(typeof(CustomGLoader));
        }

        // ----- packages and view objects -----

        /// <summary>The FairyGUI package <paramref name="packageName"/> as it is loaded now (its package is null if it is not).</summary>
        public static UIPackageRef FindPackage(string packageName)
        {
            return new UIPackageRef(packageName, string.IsNullOrEmpty(packageName) ? null : UIPackage.GetByName(packageName));
        }

        /// <summary>Adds the FairyGUI package <paramref name="packageName"/> unless it is there already.</summary>
        public static UIPackage PreloadPackage(string packageName)
        {
            if (string.IsNullOrEmpty(packageName))
            {
                return null;
            }
            UIPackage package = UIPackage.GetByName(packageName);
            if (package == null)
            {
                package = UIPackage.AddPackage(packageName);
            }
            return package;
        }

        /// <summary>Adds the FairyGUI package <paramref name="packageName"/> unless it is there already.</summary>
        public static FSTask PreloadPackageAsync(string packageName)
        {
            PreloadPackage(packageName);
            return FSTask.CompletedTask;
        }

        /// <summary>Adds each FairyGUI package that is not there already.</summary>
        public static FSTask PreloadPackagesAsync(params string[] packageNames)
        {
            foreach (string name in packageNames)
            {
                PreloadPackage(name);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>Splits "Resource.Package" at its last dot.</summary>
        public static void SplitViewName(string viewName, out string resource, out string package)
        {
            int dot = viewName.LastIndexOf('.');
            resource = dot < 0 ? viewName : viewName.Substring(0, dot);
            package = dot < 0 ? string.Empty : viewName.Substring(dot + 1);
        }

        /// <summary>Whether the view name names a popup (its Resource starts with "Popup" or "MsgBox").</summary>
        public static bool IsPopupName(string viewName)
        {
            string resource;
            string package;
            SplitViewName(viewName, out resource, out package);
            return resource.StartsWith("Popup", StringComparison.Ordinal) || resource.StartsWith("MsgBox", StringComparison.Ordinal);
        }

        /// <summary>
        /// Makes the view object of <paramref name="viewName"/> from its package's component
        /// (null, with an error logged, if there is no such component).
        /// </summary>
        public static UIObject CreateViewObject(string viewName)
        {
            string resource;
            string package;
            SplitViewName(viewName, out resource, out package);
            PreloadPackage(package);
            GObject created = UIPackage.CreateObject(package, resource);
            GComponent component = created != null ? created.asCom : null;
            if (resource.StartsWith("MsgBox", StringComparison.Ordinal))
            {
                MsgBoxWindow msgBox = new MsgBoxWindow();
                msgBox.name = viewName;
                bool hasLayout = component != null && component.GetChild("okButton") != null;
                msgBox.contentPane = hasLayout ? component : UIMsgBox.MakeContent();
                return new UIMsgBox(viewName, msgBox);
            }
            if (component == null)
            {
                Debug.LogError("[UIModule] no component " + resource + " in package " + package);
                return null;
            }
            if (IsPopupName(viewName))
            {
                PopupWindow window = new PopupWindow();
                window.name = viewName;
                window.contentPane = component;
                return new UIPopup(viewName, window);
            }
            component.name = viewName;
            return new UIObject(viewName, component);
        }

        /// <summary>The view object of <paramref name="viewName"/>, made if needed.</summary>
        public static UIObject GetObject(string viewName)
        {
            ViewComponent view = VeryFacade.Instance.GetView(viewName);
            if (view != null)
            {
                return view.Object;
            }
            view = VeryFacade.Instance.RetrieveOrMakeView(viewName);
            return view != null ? view.Object : null;
        }

        /// <summary>
        /// Walks the view objects made so far, by view name (a snapshot: views made or removed
        /// while walking are not seen).
        /// </summary>
        public static IEnumerator<KeyValuePair<string, UIObject>> GetUiObjectsInumerator()
        {
            var objects = new List<KeyValuePair<string, UIObject>>();
            foreach (ViewComponent view in VeryFacade.Instance.Views)
            {
                objects.Add(new KeyValuePair<string, UIObject>(view.Name, view.Object));
            }
            return objects.GetEnumerator();
        }

        // ----- message boxes -----

        /// <summary>Whether a message box of this kind shows a cancel button beside its confirm button.</summary>
        public static bool IsTwoButtons(MsgBoxType type)
        {
            return type >= MsgBoxType.OkCancel;
        }

        /// <summary>
        /// Shows the shared message box; completes with 1 (confirm), 0 (cancel) or -1 (closed).
        /// <paramref name="okbtnname"/> and <paramref name="cancelbtnname"/> replace the button
        /// texts; <paramref name="openUrl"/>, if given, is opened when the box is confirmed.
        /// While a box shown with a <paramref name="uniqueName"/> is open, another call with the
        /// same name shows nothing and completes with -1 (closed).
        /// </summary>
        public static async FSTask<int> MsgBox(string title, string desc, MsgBoxType type = MsgBoxType.OK, string okbtnname = null, string cancelbtnname = null, string openUrl = null, string uniqueName = null)
        {
            UIMsgBox box = GetObject(MsgBoxViewName) as UIMsgBox;
            if (box == null)
            {
                Debug.LogError("[UIModule] MsgBox " + title + ": " + desc);
                return (int)MsgBoxRes.CLOSE;
            }
            if (!string.IsNullOrEmpty(uniqueName) && !_openUniqueMsgBoxes.Add(uniqueName))
            {
                return (int)MsgBoxRes.CLOSE;
            }
            box.SetContent(title, desc, okbtnname, cancelbtnname, IsTwoButtons(type) ? "okCancel" : "okOnly");
            int result;
            try
            {
                result = await box.ShowModal();
            }
            finally
            {
                if (!string.IsNullOrEmpty(uniqueName))
                {
                    _openUniqueMsgBoxes.Remove(uniqueName);
                }
            }
            if (result == (int)MsgBoxRes.OK && !string.IsNullOrEmpty(openUrl))
            {
                UnityEngine.Application.OpenURL(openUrl);
            }
            return result;
        }

        /// <summary>
        /// Makes a window whose content is the component <paramref name="componentName"/> of the
        /// package at <paramref name="packagePath"/> (its last part is the package name); null,
        /// with an error logged, when there is no such component. A
        /// <paramref name="fullScreen"/> window covers the stage; <paramref name="layer"/> is the
        /// layer it belongs to (windows stack in show order here).
        /// </summary>
        public static FSTask<Window> CreateWindow(string packagePath, string componentName, bool fullScreen, UILayer layer)
        {
            UIPackage package = PreloadPackage(packagePath);
            GObject created = package != null ? UIPackage.CreateObject(package.name, componentName) : null;
            GComponent content = created != null ? created.asCom : null;
            if (content == null)
            {
                Debug.LogError("[UIModule] no component " + componentName + " in package " + packagePath);
                return FSTask.FromResult<Window>(null);
            }
            Window window = new Window();
            window.name = componentName;
            window.contentPane = content;
            if (fullScreen)
            {
                window.MakeFullScreen();
            }
            return FSTask.FromResult(window);
        }

        /// <summary>
        /// Shows an error in the shared message box and, once it is closed, calls
        /// <paramref name="onClosed"/> (if given).
        /// </summary>
        public static async FSTask ShowMessageError(string desc, Action onClosed)
        {
            await MsgBox(string.Empty, desc);
            if (onClosed != null)
            {
                onClosed();
            }
        }

        /// <summary>Shows <paramref name="desc"/> in the shared message box, without a title.</summary>
        public static FSTask<int> MsgBox(string desc, MsgBoxButton buttons)
        {
            return MsgBox(string.Empty, desc, MsgBoxType.OK);
        }

        /// <summary>The unique names of the message boxes that are open now.</summary>
        private static readonly System.Collections.Generic.HashSet<string> _openUniqueMsgBoxes = new System.Collections.Generic.HashSet<string>();

        /// <summary>The message box of the main window in the two-window mode (the shared one otherwise).</summary>
        public static FSTask<int> MsgBoxMultiMian(string title, string desc, MsgBoxType type = MsgBoxType.OK, string okbtnname = null, string cancelbtnname = null, string openUrl = null)
        {
            return MsgBox(title, desc, type, okbtnname, cancelbtnname, openUrl);
        }

        // ----- modal wait and hints -----

        /// <summary>Shows FairyGUI's modal wait (once, however often it is asked for).</summary>
        public static void ShowModalWait()
        {
            GRoot.inst.ShowModalWait();
        }

        /// <summary>Closes the modal wait.</summary>
        public static void CloseModalWait()
        {
            GRoot.inst.CloseModalWait();
        }

        /// <summary>Shows a short message as a hint; the kind changes nothing here.</summary>
        public static void ShowMsg(string text, MessageType messageType = MessageType.Normal)
        {
            ShowHint(text);
        }

        /// <summary>Shows <paramref name="text"/> over everything for 2 s (3.5 s with <paramref name="longTime"/>).</summary>
        public static async void ShowHint(string text, bool longTime = false)
        {
            Debug.Log("[Hint] " + text);
            GComponent hint = new GComponent();
            hint.name = "Hint";
            GTextField label = new GTextField();
            label.name = "text";
            label.text = text ?? string.Empty;
            hint.AddChild(label);
            GRoot.inst.AddChild(hint);
            await FSTask.Delay(longTime ? 3500 : 2000);
            hint.Dispose();
        }

        // ----- windows -----

        /// <summary>
        /// Hides every popup that is showing except the named ones (and the message box unless
        /// <paramref name="includeMsgBox"/>).
        /// </summary>
        public static void CloseAllWindows(bool includeMsgBox = false, List<string> exceptViewNames = null)
        {
            foreach (ViewComponent view in new List<ViewComponent>(VeryFacade.Instance.Views))
            {
                UIPopup popup = view.Object as UIPopup;
                if (popup == null || !popup.IsShowing)
                {
                    continue;
                }
                if (exceptViewNames != null && exceptViewNames.Contains(view.Name))
                {
                    continue;
                }
                if (popup is UIMsgBox && !includeMsgBox)
                {
                    continue;
                }
                popup.Window.HideImmediately();
            }
        }

        // ----- sub-window -----

        /// <summary>
        /// Turns on the two-window mode: a sub-window of <paramref name="size"/> at
        /// <paramref name="pos"/>, in which the named packages and views are shown.
        /// </summary>
        public static void InitialSubWindow(string[] packageNames, string[] viewNames, Vector2 size, Vector2 pos)
        {
            if (SubwindowRoot == null)
            {
                SubwindowRoot = new GComponent();
                SubwindowRoot.name = "SubWindow";
                _subWindowBackground = new GGraph();
                _subWindowBackground.name = "background";
                SubwindowRoot.AddChild(_subWindowBackground);
                GRoot.inst.AddChild(SubwindowRoot);
            }
            SubWindowPackages.Clear();
            SubWindowViews.Clear();
            if (packageNames != null)
            {
                SubWindowPackages.UnionWith(packageNames);
            }
            if (viewNames != null)
            {
                SubWindowViews.UnionWith(viewNames);
            }
            ResizeSubWindow(size, pos);
            IsSubWindowMode = true;
        }

        /// <summary>Moves and sizes the sub-window.</summary>
        public static void ResizeSubWindow(Vector2 size, Vector2 pos)
        {
            if (SubwindowRoot == null)
            {
                return;
            }
            SubwindowRoot.SetSize(size.x, size.y);
            SubwindowRoot.SetXY(pos.x, pos.y);
            _subWindowBackground.SetSize(size.x, size.y);
        }

        /// <summary>Turns off the two-window mode and frees the sub-window.</summary>
        public static void DisposeSubWindow()
        {
            IsSubWindowMode = false;
            SubwindowTeacherLiveScreen = null;
            if (SubwindowRoot != null)
            {
                SubwindowRoot.Dispose();
                SubwindowRoot = null;
                _subWindowBackground = null;
            }
            SubWindowPackages.Clear();
            SubWindowViews.Clear();
        }

        /// <summary>Shows or hides the sub-window's background.</summary>
        public static void SetSubWindowBGVisible(bool visible)
        {
            if (_subWindowBackground != null)
            {
                _subWindowBackground.visible = visible;
            }
        }

        /// <summary>
        /// The component a view is placed in: the sub-window in two-window mode when the view or
        /// its package is shown there, otherwise the stage root.
        /// </summary>
        public static GComponent GetAnchorParent(string viewName)
        {
            if (!IsSubWindowMode || SubwindowRoot == null || string.IsNullOrEmpty(viewName))
            {
                return GRoot.inst;
            }
            string resource;
            string package;
            SplitViewName(viewName, out resource, out package);
            bool inSubWindow = SubWindowViews.Contains(viewName) || SubWindowPackages.Contains(package);
            return inSubWindow ? SubwindowRoot : GRoot.inst;
        }

        /// <summary>
        /// Ties a window made for <paramref name="viewName"/> to the component it is placed in
        /// (the window and its content keep it as their anchor parent), names it, keeps
        /// <paramref name="data"/> on it when given, and centres it in the anchor's area.
        /// </summary>
        public static void OnLoadEnd(Window window, GComponent anchorParent, string viewName, string url, object data)
        {
            if (window == null)
            {
                return;
            }
            window.name = viewName;
            window.anchorParent = anchorParent;
            if (window.contentPane != null)
            {
                window.contentPane.anchorParent = anchorParent;
            }
            if (data != null)
            {
                window.data = data;
            }
            if (anchorParent != null)
            {
                window.SetXY(anchorParent.x + (anchorParent.width - window.width) / 2,
                    anchorParent.y + (anchorParent.height - window.height) / 2);
            }
        }

        /// <summary>
        /// Called when a window's content goes on the stage: the window is kept inside its anchor
        /// parent's area.
        /// </summary>
        public static void OnAddStage(GComponent content, GComponent anchorParent)
        {
            GObject window = content != null ? content.parent : null;
            if (window == null || anchorParent == null)
            {
                return;
            }
            float maxX = anchorParent.x + Mathf.Max(0, anchorParent.width - window.width);
            float maxY = anchorParent.y + Mathf.Max(0, anchorParent.height - window.height);
            window.SetXY(Mathf.Clamp(window.x, anchorParent.x, maxX), Mathf.Clamp(window.y, anchorParent.y, maxY));
        }

        /// <summary>Sets the teacher's live screen of the sub-window (null: none).</summary>
        public static void SetSubwindowTeacherLiveScreen(GObject screen)
        {
            SubwindowTeacherLiveScreen = screen;
        }
    }
}
