using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns.Facade;
using PureMVC.Patterns.Observer;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// The app's facade: proxies by name, commands by notification name, mediators by name, and
    /// the views: made from "Resource.Package" names, shown as popups (ShowWindowAsync), as
    /// overlays (ShowMediators) or as the current screen (NavigateView / NavigateBack).
    /// <see cref="SendNotification"/> queues a notification until the next frame
    /// (<see cref="Update"/>, called by AppModule each frame);
    /// <see cref="SendNotificationImmediately"/> delivers it at once.
    /// </summary>
    public partial class VeryFacade : Facade
    {
        private static VeryFacade _instance;

        private readonly Queue<INotification> _pending = new Queue<INotification>();
        private readonly Dictionary<string, ViewComponent> _views = new Dictionary<string, ViewComponent>();
        private ViewComponent _currentView;
        /// <summary>
        /// In the two-window mode, the sub-window's screen that stays beside a course stage opened
        /// at once in the main window (the live room during a quiz).
        /// </summary>
        private ViewComponent _besideView;
        private readonly Dictionary<Type, ICommand> _controllers = new Dictionary<Type, ICommand>();

        /// <summary>
        /// The long-lived instance of a command class (a controller), made on the first ask and
        /// kept by the facade, for the state and events that outlive one notification.
        /// </summary>
        public T GetController<T>() where T : class, ICommand, new()
        {
            ICommand controller;
            if (!_controllers.TryGetValue(typeof(T), out controller))
            {
                controller = new T();
                _controllers[typeof(T)] = controller;
            }
            return (T)controller;
        }

        /// <summary>The app's one facade.</summary>
        public static VeryFacade Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VeryFacade();
                    GetInstance(() => _instance);
                    // The framework's navigation command, sent as "NAVIGATE" (e.g. to forget the screens).
                    _instance.RegisterCommand(NavigateUICommand.Name, () => new NavigateUICommand());
                }
                return _instance;
            }
        }

        /// <summary>The name of the current screen (null before the first navigation).</summary>
        public string CurrentViewName
        {
            get { return _currentView != null ? _currentView.Name : null; }
        }

        // ----- notifications -----

        /// <summary>Queues a notification; it reaches commands and mediators on the next frame.</summary>
        public override void SendNotification(string notificationName, object body = null, string type = null)
        {
            if (notificationName == null)
            {
                return;
            }
            lock (_pending)
            {
                _pending.Enqueue(new Notification(notificationName, body, type));
            }
        }

        /// <summary>Delivers a notification to its command and mediators at once.</summary>
        public void SendNotificationImmediately(string notificationName, object body = null, string type = null)
        {
            if (notificationName == null)
            {
                return;
            }
            NotifyObservers(new Notification(notificationName, body, type));
        }

        /// <summary>
        /// Delivers a notification at once whose body is the given values in order, as an object[]
        /// (e.g. a header text and a progress number).
        /// </summary>
        public void SendNotificationImmediately(string notificationName, object arg0, object arg1, params object[] more)
        {
            object[] body = new object[2 + (more == null ? 0 : more.Length)];
            body[0] = arg0;
            body[1] = arg1;
            if (more != null)
            {
                Array.Copy(more, 0, body, 2, more.Length);
            }
            SendNotificationImmediately(notificationName, body, null);
        }

        /// <summary>As <see cref="SendNotification"/> (named for senders that are not logged).</summary>
        public void SendNoLogNotification(string notificationName, object body = null, string type = null)
        {
            SendNotification(notificationName, body, type);
        }

        /// <summary>As <see cref="SendNotificationImmediately"/> (named for senders that are not logged).</summary>
        public void SendNoLogNotificationImmediately(string notificationName, object body = null, string type = null)
        {
            SendNotificationImmediately(notificationName, body, type);
        }

        /// <summary>
        /// Delivers the notifications queued before this call (called once a frame, on the main
        /// thread); those queued while delivering wait for the next frame. Notifications may be
        /// queued from any thread.
        /// </summary>
        public void Update()
        {
            INotification[] due;
            lock (_pending)
            {
                due = _pending.ToArray();
                _pending.Clear();
            }
            foreach (INotification notification in due)
            {
                try
                {
                    NotifyObservers(notification);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ----- proxies and mediators -----

        /// <summary>The registered proxy of type <typeparamref name="T"/> (by its class name first).</summary>
        public T RetrieveProxy<T>() where T : class, IProxy
        {
            T byName = RetrieveProxy(typeof(T).Name) as T;
            if (byName != null)
            {
                return byName;
            }
            foreach (IProxy proxy in Proxies)
            {
                T typed = proxy as T;
                if (typed != null)
                {
                    return typed;
                }
            }
            return null;
        }

        /// <summary>As <see cref="RetrieveProxy{T}"/>.</summary>
        public T GetProxy<T>() where T : class, IProxy
        {
            return RetrieveProxy<T>();
        }

        /// <summary>
        /// Registers a view's mediator: it gets OnRegister(<paramref name="args"/>) and from then on
        /// the notifications it lists. Another mediator of the same name is removed first.
        /// </summary>
        public void RegisterMediator(VeryMediator mediator, object[] args)
        {
            if (mediator == null)
            {
                return;
            }
            IMediator existing = RetrieveMediator(mediator.MediatorName);
            if (existing != null && !ReferenceEquals(existing, mediator))
            {
                RemoveMediator(mediator.MediatorName);
            }
            else if (existing != null)
            {
                return;
            }
            mediator.PrepareRegister(args);
            RegisterMediator(mediator);
        }

        // ----- views -----

        /// <summary>The view made for <paramref name="viewName"/>, or null if none was made yet.</summary>
        public ViewComponent GetView(string viewName)
        {
            ViewComponent view;
            return viewName != null && _views.TryGetValue(viewName, out view) ? view : null;
        }

        /// <summary>The view made for <paramref name="viewName"/>, or null if none was made yet.</summary>
        public ViewComponent RetrieveView(string viewName)
        {
            return GetView(viewName);
        }

        /// <summary>
        /// The view for <paramref name="viewName"/>, made (its package loaded first) if needed;
        /// null if its package has no such component. Its mediators are not registered.
        /// </summary>
        public FSTask<ViewComponent> RetrieveViewAsync(string viewName)
        {
            return FSTask.FromResult(RetrieveOrMakeView(viewName));
        }

        /// <summary>
        /// The view for <paramref name="viewName"/> if it may be opened: a view opens if a
        /// mediator factory was registered under its name (VeryMediator.RegisterFactory) or its
        /// package holds its component (a view without code, such as the modal wait). Logs an
        /// error and gives null otherwise.
        /// </summary>
        private async FSTask<ViewComponent> RetrieveOpenableViewAsync(string viewName)
        {
            string resource;
            string package;
            UIModule.SplitViewName(viewName, out resource, out package);
            UIPackage pkg = UIModule.PreloadPackage(package);
            if (!VeryMediator.HasFactory(viewName) && (pkg == null || pkg.GetItemByName(resource) == null))
            {
                Debug.LogError("[VeryFacade] no mediator is registered for view " + viewName);
                return null;
            }
            ViewComponent view = await RetrieveViewAsync(viewName);
            if (view == null)
            {
                Debug.LogError("[VeryFacade] no view " + viewName);
            }
            return view;
        }

        /// <summary>Every view made so far.</summary>
        public IEnumerable<ViewComponent> Views
        {
            get { return _views.Values; }
        }

        internal ViewComponent RetrieveOrMakeView(string viewName)
        {
            ViewComponent view = GetView(viewName);
            if (view != null || string.IsNullOrEmpty(viewName))
            {
                return view;
            }
            UIObject uiObject = UIModule.CreateViewObject(viewName);
            if (uiObject == null)
            {
                return null;
            }
            view = new ViewComponent(viewName, uiObject);
            _views[viewName] = view;
            UIPopup popup = uiObject as UIPopup;
            if (popup != null)
            {
                ViewComponent made = view;
                popup.Window.Hidden += () => FairyGUI.Timers.inst.CallLater(param => RemoveMediatorsIfStillHidden(made));
            }
            return view;
        }

        /// <summary>
        /// A popup's mediators go once it has hidden, at the next frame, unless it shows again by
        /// then (a popup taken off the stage and straight back on, to bring it to the front, has
        /// not hidden).
        /// </summary>
        private static void RemoveMediatorsIfStillHidden(ViewComponent view)
        {
            if (!view.Object.IsShowing)
            {
                view.RemoveMediators();
            }
        }

        /// <summary>Hides a view, removes its mediators and frees it.</summary>
        public void RemoveView(ViewComponent view)
        {
            if (view == null)
            {
                return;
            }
            view.RemoveMediators();
            if (view.Object.IsShowing)
            {
                view.Object.Hide();
            }
            _views.Remove(view.Name);
            if (ReferenceEquals(_currentView, view))
            {
                _currentView = null;
            }
            if (ReferenceEquals(_besideView, view))
            {
                _besideView = null;
            }
            view.Object.Dispose();
        }

        /// <summary>
        /// Shows the popup <paramref name="viewName"/> with its mediators registered with
        /// <paramref name="args"/>; completes with the popup's result when it hides (-1 if the view
        /// cannot be opened: no mediator is registered for it; 0 at once for a view that is not a
        /// popup).
        /// </summary>
        public async FSTask<int> ShowWindowAsync(string viewName, object[] args = null, bool modal = true)
        {
            ViewComponent view = await RetrieveOpenableViewAsync(viewName);
            if (view == null)
            {
                return -1;
            }
            UIPopup popup = view.Object as UIPopup;
            if (popup == null)
            {
                view.Object.Show(false);
                view.RegisterMediators(args);
                return 0;
            }
            PopupWindow window = popup.Window;
            window.result = 0;
            FSTask<int> hidden = window.WaitForHide();
            view.RemoveMediators();
            popup.Show(modal);
            view.RegisterMediators(args);
            return await hidden;
        }

        /// <summary>
        /// As <see cref="ShowWindowAsync(string, object[], bool)"/> with one argument, which the
        /// popup's mediators get as args[0].
        /// </summary>
        public FSTask<int> ShowWindowAsync(string viewName, object arg, bool modal = true)
        {
            return ShowWindowAsync(viewName, new object[] { arg }, modal);
        }

        /// <summary>
        /// As <see cref="ShowWindowAsync(string, object, bool)"/> for an engine object (a texture):
        /// without it, the engine object's conversion to bool would pick the modal-flag overload.
        /// </summary>
        public FSTask<int> ShowWindowAsync<T>(string viewName, T arg, bool modal = true) where T : UnityEngine.Object
        {
            return ShowWindowAsync(viewName, new object[] { arg }, modal);
        }

        /// <summary>
        /// As <see cref="ShowWindowAsync(string, object[], bool)"/> (modal) with two or more
        /// arguments, which the popup's mediators get in order as args[0], args[1], ...
        /// </summary>
        public FSTask<int> ShowWindowAsync(string viewName, object arg0, object arg1, params object[] more)
        {
            object[] args = new object[2 + (more == null ? 0 : more.Length)];
            args[0] = arg0;
            args[1] = arg1;
            if (more != null)
            {
                Array.Copy(more, 0, args, 2, more.Length);
            }
            return ShowWindowAsync(viewName, args, true);
        }

        /// <summary>
        /// As <see cref="ShowWindowAsync(string, object[], bool)"/> with the modal flag first and
        /// the popup's arguments after it, as args[0], args[1], ...
        /// </summary>
        public FSTask<int> ShowWindowAsync(string viewName, bool modal, params object[] args)
        {
            return ShowWindowAsync(viewName, args, modal);
        }

        /// <summary>Whether the view <paramref name="viewName"/> is showing.</summary>
        public bool IsViewShowing(string viewName)
        {
            ViewComponent view = GetView(viewName);
            return view != null && view.Object.IsShowing;
        }

        /// <summary>
        /// Shows the view <paramref name="viewName"/> over the current screen (a popup as a
        /// window) and registers its mediators with <paramref name="args"/>.
        /// </summary>
        public async FSTask ShowMediators(string viewName, params object[] args)
        {
            ViewComponent view = await RetrieveOpenableViewAsync(viewName);
            if (view == null)
            {
                return;
            }
            view.RemoveMediators();
            view.Object.Show(view.Object is UIPopup);
            view.RegisterMediators(args);
        }

        /// <summary>
        /// Makes <paramref name="viewName"/> the current screen: the current one's mediators are
        /// removed, the new one is shown with its mediators registered with
        /// <paramref name="args"/>, then (after NavigateUICommand's transition, if any) the old one
        /// is hidden. If the screen is on the navigation stack already, the stack goes back to it.
        /// With no arguments the mediators get null, as a window shown without them does.
        /// </summary>
        public async FSTask NavigateView(string viewName, params object[] args)
        {
            await ShowScreenAsync(viewName, args is { Length: 0 } ? null : args, false);
        }

        /// <summary>
        /// As <see cref="NavigateView"/>, but the old screen is hidden at once, without
        /// NavigateUICommand's transition; in the two-window mode a screen of the other window
        /// stays beside the new one until the next change of screen.
        /// </summary>
        public async FSTask NavigateViewImmediately(string viewName, params object[] args)
        {
            await ShowScreenAsync(viewName, args is { Length: 0 } ? null : args, false, true);
        }

        /// <summary>
        /// Goes back to the previous screen, which gets <paramref name="args"/> in OnRegister, or
        /// (none given) the arguments it was shown with before. Does nothing on the first screen.
        /// </summary>
        public void NavigateBack(params object[] args)
        {
            NavigateUICommand.Entry previous = NavigateUICommand.Pop();
            if (previous == null)
            {
                return;
            }
            object[] backArgs = args != null && args.Length > 0 ? args : previous.Args;
            ShowScreenAsync(previous.Name, backArgs, true).Forget();
        }

        private async FSTask ShowScreenAsync(string viewName, object[] args, bool back, bool immediately = false)
        {
            ViewComponent view = await RetrieveOpenableViewAsync(viewName);
            if (view == null)
            {
                return;
            }
            // Only a screen that opens goes on the navigation stack.
            if (!back)
            {
                NavigateUICommand.Push(viewName, args);
            }
            ViewComponent from = _currentView;
            if (immediately && from != null && UIModule.IsSubWindowMode
                && UIModule.GetAnchorParent(from.Name) != UIModule.GetAnchorParent(viewName))
            {
                // The stage opens in the main window; the sub-window keeps its screen.
                _besideView = from;
                from = null;
            }
            else if (!immediately && _besideView != null && !ReferenceEquals(_besideView, view))
            {
                // The next screen change (leaving the live class) takes the screen beside away too.
                _besideView.RemoveMediators();
                _besideView.Object.Hide();
                _besideView = null;
            }
            _currentView = view;
            if (from != null && !ReferenceEquals(from, view))
            {
                from.RemoveMediators();
            }
            view.RemoveMediators();
            view.Object.Show(false);
            view.RegisterMediators(args);
            if (from == null || ReferenceEquals(from, view))
            {
                return;
            }
            Action finish = () =>
            {
                if (!ReferenceEquals(_currentView, from))
                {
                    from.Object.Hide();
                }
            };
            Func<string, string, bool> immediate = NavigateUICommand.WillNavigateImmediate;
            Action<ViewComponent, ViewComponent, Action> transition = back ? NavigateUICommand.BackTransition : NavigateUICommand.NavigateTransition;
            if (immediately || transition == null || immediate == null || immediate(from.Name, view.Name))
            {
                finish();
            }
            else
            {
                transition(from, view, finish);
            }
        }

        /// <summary>
        /// Whether hints go to the app's own hint view (as a "SHOW_CUSTOM_HINT" notification with
        /// the text) rather than the framework's.
        /// </summary>
        public static bool UseCustomHint { get; set; }

        /// <summary>
        /// Shows a short message over everything for a while (longer with
        /// <paramref name="longTime"/>); see <see cref="UseCustomHint"/>.
        /// </summary>
        public void ShowHint(string text, bool longTime = false)
        {
            if (UseCustomHint)
            {
                SendNotificationImmediately("SHOW_CUSTOM_HINT", text);
                return;
            }
            UIModule.ShowHint(text, longTime);
        }
    }
}
