using System;
using FairyGUI;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>The creation screens that a live course quiz opens beside the course.</summary>
    public static class CreationGui
    {
        /// <summary>The side panel: the sub window of the two-window mode.</summary>
        public static class SidePanel
        {
            /// <summary>Hides the side panel (the sub window), if there is one.</summary>
            public static void Hide()
            {
                if (UIModule.SubwindowRoot != null)
                {
                    UIModule.SubwindowRoot.visible = false;
                }
            }
        }

        /// <summary>The creation view that is open now (at most one).</summary>
        public class OpenedUIView : IDisposable
        {
            /// <summary>The open view; null when none is open.</summary>
            public static OpenedUIView Current { get; private set; }

            /// <summary>The view's display object.</summary>
            public GObject view { get; private set; }

            /// <summary>Opens <paramref name="view"/> as the current creation view (closing the one before).</summary>
            public OpenedUIView(GObject view)
            {
                if (Current != null)
                {
                    Current.Dispose();
                }

                this.view = view;
                Current = this;
            }

            /// <summary>Closes the view: removes and disposes its display object.</summary>
            public void Dispose()
            {
                if (view != null)
                {
                    view.RemoveFromParent();
                    view.Dispose();
                    view = null;
                }

                if (Current == this)
                {
                    Current = null;
                }
            }
        }
    }
}
