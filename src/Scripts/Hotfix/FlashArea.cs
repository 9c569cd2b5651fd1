using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>An area of the IDE stage that can be shown or hidden (the turtle, the sprite set...).</summary>
    public class FlashArea
    {
        /// <summary>The area's view.</summary>
        public FlashAreaUI UI { get; } = new FlashAreaUI();

        /// <summary>Whether the area is shown.</summary>
        public bool Visible
        {
            get { return UI.Visible; }
            set { UI.Visible = value; }
        }
    }

    /// <summary>The view of a stage area.</summary>
    public class FlashAreaUI
    {
        /// <summary>The area's component, once laid out.</summary>
        public GComponent Component;

        /// <summary>Whether the area is shown.</summary>
        public bool Visible
        {
            get { return Component == null || Component.visible; }
            set { if (Component != null) Component.visible = value; }
        }

        /// <summary>Keeps the work area inside its parent.</summary>
        public void CheckControlWorkAreaSize()
        {
            if (Component == null || Component.parent == null) return;
            if (Component.width > Component.parent.width) Component.width = Component.parent.width;
            if (Component.height > Component.parent.height) Component.height = Component.parent.height;
        }
    }
}
