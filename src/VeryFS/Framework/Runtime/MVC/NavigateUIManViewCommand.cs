using System.Collections.Generic;
using PureMVC.Interfaces;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// The navigation of the main window while the sub-window is open: the notification's type is
    /// the view to show (its body the view's arguments, an object[]), or "__REMOVE_NAVIGATE_VIEWS",
    /// which forgets the main window's screens.
    /// </summary>
    public class NavigateUIManViewCommand : VeryCommand
    {
        /// <summary>The notification type that forgets the main window's screens.</summary>
        public const string RemoveNavigateViews = "__REMOVE_NAVIGATE_VIEWS";

        private static readonly List<string> MainViews = new List<string>();

        public override void Execute(INotification notification)
        {
            string viewName = notification.Type;
            if (string.IsNullOrEmpty(viewName))
            {
                return;
            }
            if (viewName == RemoveNavigateViews)
            {
                MainViews.Clear();
                return;
            }
            int index = MainViews.IndexOf(viewName);
            if (index >= 0)
            {
                MainViews.RemoveRange(index, MainViews.Count - index);
            }
            MainViews.Add(viewName);
            object[] args = notification.Body as object[] ?? new object[0];
            Facade.NavigateView(viewName, args);
        }
    }
}
