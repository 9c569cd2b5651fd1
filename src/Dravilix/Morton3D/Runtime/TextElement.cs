/*
 * Creates a FairyGUI text field with a given text, font size and color, centered both ways. The
 * field starts auto-sizing to its text. SetAutoSize switches between single-line auto-sizing and a
 * fixed-size, multi-line field. Color reads and writes the field's color directly.
 */
using FairyGUI;
using UnityEngine;

namespace Dravilix.Morton3D.Runtime
{
    /// <summary>
    /// 文本元素
    /// </summary>
    public class TextElement : GUIElement
    {
        public TextElement(string text, int fontSize, Color color) : base(UIObjectFactory.NewObject(ObjectType.Text))
        {
            var textField = go.asTextField;
            // With autoSize set to Both right after, this initial 50x50 size is replaced once the
            // text is measured.
            textField.SetSize(50, 50);
            textField.autoSize = AutoSizeType.Both;
            // The format is changed on a local reference and then assigned back so the field
            // applies the new color, size and alignment.
            TextFormat textFormat = textField.textFormat;
            textFormat.color = color;
            textFormat.size = fontSize;
            textFormat.align = AlignType.Center;
            textField.textFormat = textFormat;
            textField.verticalAlign = VertAlignType.Middle;
            textField.text = text;
        }

        /// <summary>
        /// 设置自适应
        /// </summary>
        /// <param name="auto"></param>
        public void SetAutoSize(bool auto)
        {
            var textField = go.asTextField;
            // Auto-size is paired with single-line text. Fixed size allows wrapping within the
            // current width and height.
            if (auto == true)
            {
                textField.singleLine = true;
                textField.autoSize = AutoSizeType.Both;
            }
            else
            {
                textField.autoSize = AutoSizeType.None;
                textField.singleLine = false;
            }
        }

        public Color Color
        {
            get
            {
                return go.asTextField.color;
            }
            set
            {
                go.asTextField.color = value;
            }
        }
    }
}
