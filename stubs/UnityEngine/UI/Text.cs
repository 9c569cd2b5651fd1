// Stand-in for Unity's UnityEngine.UI.Text (the engine is not here): a UI text element (text, font
// and layout settings are kept; nothing is drawn).
namespace UnityEngine.UI
{
    /// <summary>Displays a string.</summary>
    public class Text : MaskableGraphic
    {
        private string value = string.Empty;

        public virtual string text
        {
            get { return value; }
            set { this.value = value ?? string.Empty; }
        }

        public Font font { get; set; }

        public int fontSize { get; set; } = 14;

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }
    }
}
