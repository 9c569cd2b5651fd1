// Stand-in for FairyGUI's InputTextField display node (the UI library is not here): the text being
// edited, its caret and selection, and the input's limits.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The display node of a text input.</summary>
    public class InputTextField : RichTextField
    {
        private string _text = string.Empty;
        private int _caretPosition;
        private int _selectionStart;

        public int maxLength;
        public bool editable = true;
        public bool hideInput;
        public bool keyboardInput = true;
        public int keyboardType;
        public bool disableIME;
        public bool displayAsPassword;
        public bool keepCaretAtLast;
        public bool supportCaretOnNotEditable;
        public string promptText;
        public int corner;
        public Color borderColor;
        public bool mouseWheelEnabled = true;

        /// <summary>Only characters matching this pattern may be typed (null: any).</summary>
        public string restrict;

        /// <summary>The text, cut to maxLength and filtered by restrict.</summary>
        public new string text
        {
            get { return _text; }
            set
            {
                string v = value ?? string.Empty;
                if (!string.IsNullOrEmpty(restrict))
                {
                    try
                    {
                        v = string.Concat(Regex.Matches(v, restrict));
                    }
                    catch (System.ArgumentException)
                    {
                    }
                }

                if (maxLength > 0 && v.Length > maxLength)
                {
                    v = v.Substring(0, maxLength);
                }

                _text = v;
                textField.text = displayAsPassword ? new string('*', v.Length) : v;
                if (_caretPosition > _text.Length || keepCaretAtLast)
                {
                    _caretPosition = _text.Length;
                }

                _selectionStart = _caretPosition;
            }
        }

        public int caretPosition
        {
            get { return _caretPosition; }
            set
            {
                _caretPosition = Mathf.Clamp(value, 0, _text.Length);
                _selectionStart = _caretPosition;
            }
        }

        public int selectionBeginIndex
        {
            get { return Mathf.Min(_selectionStart, _caretPosition); }
        }

        public int selectionEndIndex
        {
            get { return Mathf.Max(_selectionStart, _caretPosition); }
        }

        public void SetSelection(int start, int length)
        {
            _selectionStart = Mathf.Clamp(start, 0, _text.Length);
            _caretPosition = length < 0 ? _text.Length : Mathf.Clamp(start + length, 0, _text.Length);
        }

        /// <summary>Replaces the selection (or inserts at the caret) and fires onChanged.</summary>
        public void ReplaceSelection(string value)
        {
            int begin = selectionBeginIndex;
            int end = selectionEndIndex;
            string t = _text.Substring(0, begin) + (value ?? string.Empty) + _text.Substring(end);
            text = t;
            caretPosition = begin + (value ?? string.Empty).Length;
            DispatchOnChanged();
        }

        private void DispatchOnChanged()
        {
            DispatchEvent("onChanged");
        }
    }
}
