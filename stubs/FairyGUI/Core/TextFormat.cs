// Stand-in for FairyGUI's TextFormat (the UI library is not here): font, size, colour and spacing of text.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>How a text is set: font, size, colour, spacing and alignment.</summary>
    public class TextFormat
    {
        public int size = 12;
        public string font;
        public Color color = Color.black;
        public int lineSpacing = 3;
        public int letterSpacing;
        public bool bold;
        public bool underline;
        public bool italic;
        public bool strikethrough;
        public AlignType align;
        public float outline;
        public Color outlineColor;
        public Vector2 shadowOffset;
        public Color shadowColor;
        public float advanceOffset;

        /// <summary>Highlighted with a marker of markerColor.</summary>
        public bool marker;
        public Color markerColor;

        public bool EqualStyle(TextFormat aFormat)
        {
            return size == aFormat.size && color == aFormat.color && bold == aFormat.bold && underline == aFormat.underline
                && italic == aFormat.italic && strikethrough == aFormat.strikethrough && align == aFormat.align && font == aFormat.font
                && marker == aFormat.marker && markerColor == aFormat.markerColor;
        }

        public void CopyFrom(TextFormat source)
        {
            size = source.size;
            font = source.font;
            color = source.color;
            lineSpacing = source.lineSpacing;
            letterSpacing = source.letterSpacing;
            bold = source.bold;
            underline = source.underline;
            italic = source.italic;
            strikethrough = source.strikethrough;
            align = source.align;
            outline = source.outline;
            outlineColor = source.outlineColor;
            shadowOffset = source.shadowOffset;
            shadowColor = source.shadowColor;
            advanceOffset = source.advanceOffset;
            marker = source.marker;
            markerColor = source.markerColor;
        }
    }
}
