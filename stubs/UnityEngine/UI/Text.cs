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

        public FontStyle fontStyle { get; set; }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public bool supportRichText { get; set; } = true;

        public bool resizeTextForBestFit { get; set; }

        public int resizeTextMinSize { get; set; } = 10;

        public int resizeTextMaxSize { get; set; } = 40;

        public float lineSpacing { get; set; } = 1f;

        public HorizontalWrapMode horizontalOverflow { get; set; }

        public VerticalWrapMode verticalOverflow { get; set; }

        public bool alignByGeometry { get; set; }
    }
}
