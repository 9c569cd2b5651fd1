using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// The screen navigation: the stack of screens (name and the arguments each was shown with),
    /// and the hooks that animate a change of screen. Executed as a command ("NAVIGATE"), it
    /// navigates to the notification's body (a view name, or an object[] of the name and its
    /// arguments), or, with the type "__REMOVE_NAVIGATE_VIEWS", forgets the stack.
    /// </summary>
    public class NavigateUICommand : VeryCommand
    {
        /// <summary>The notification this command is registered under.</summary>
        public const string Name = "NAVIGATE";

        /// <summary>A screen on the stack.</summary>
        internal sealed class Entry
        {
            public string Name;
            public object[] Args;
        }

        private static readonly List<Entry> Stack = new List<Entry>();

        /// <summary>
        /// Asked before each change of screen with the names of the old and new screen: true
        /// switches at once, false plays <see cref="NavigateTransition"/> or <see cref="BackTransition"/>.
        /// Null: always at once.
        /// </summary>
        public static Func<string, string, bool> WillNavigateImmediate;

        /// <summary>Animates going forward from one screen to another; must call the action when done.</summary>
        public static Action<ViewComponent, ViewComponent, Action> NavigateTransition;

        /// <summary>Animates going back from one screen to another; must call the action when done.</summary>
        public static Action<ViewComponent, ViewComponent, Action> BackTransition;

        /// <summary>The name of the screen on top of the stack (null if none).</summary>
        public static string CurrentViewName
        {
            get { return Stack.Count > 0 ? Stack[Stack.Count - 1].Name : null; }
        }

        /// <summary>Puts a screen on the stack without showing it, so that going back leads there.</summary>
        public static void AddView(string viewName)
        {
            if (CurrentViewName != viewName)
            {
                Stack.Add(new Entry { Name = viewName });
            }
        }

        /// <summary>Takes the top screen off the stack without showing another.</summary>
        public static void RemoveLastView()
        {
            if (Stack.Count > 0)
            {
                Stack.RemoveAt(Stack.Count - 1);
            }
        }

        /// <summary>Puts a screen on top; if it is on the stack already, the screens above it go.</summary>
        internal static void Push(string viewName, object[] args)
        {
            int index = Stack.FindIndex(e => e.Name == viewName);
            if (index >= 0)
            {
                Stack.RemoveRange(index, Stack.Count - index);
            }
            Stack.Add(new Entry { Name = viewName, Args = args });
        }

        /// <summary>Takes the top screen off and gives the one below (null if there is none).</summary>
        internal static Entry Pop()
        {
            if (Stack.Count < 2)
            {
                return null;
            }
            Stack.RemoveAt(Stack.Count - 1);
            return Stack[Stack.Count - 1];
        }

        public override void Execute(INotification notification)
        {
            // As NavigateUIManViewCommand: this type forgets the screens on the stack.
            if (notification.Type == NavigateUIManViewCommand.RemoveNavigateViews)
            {
                Stack.Clear();
                return;
            }
            object[] target = notification.Body as object[];
            if (target != null && target.Length > 0 && target[0] is string)
            {
                object[] args = new object[target.Length - 1];
                Array.Copy(target, 1, args, 0, args.Length);
                Facade.NavigateView((string)target[0], args);
            }
            else if (notification.Body is string)
            {
                Facade.NavigateView((string)notification.Body);
            }
        }
    }
}
