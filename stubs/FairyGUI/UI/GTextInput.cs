// Stand-in for FairyGUI's GTextInput (the UI library is not here): an editable text; typing is setting
// text and firing onChanged (onSubmit for Enter).
using System.Collections.Generic;

namespace FairyGUI
{
    /// <summary>A UI object for typing text.</summary>
    public class GTextInput : GTextField
    {
        public InputTextField inputTextField { get; private set; }

        public EventListener onChanged { get { return GetListener("onChanged"); } }
        public EventListener onSubmit { get { return GetListener("onSubmit"); } }

        public GTextInput()
        {
            focusable = true;
        }

        protected override void CreateDisplayObject()
        {
            inputTextField = new InputTextField();
            inputTextField.gOwner = this;
            _textField = inputTextField.textField;
            _textField.gOwner = this;
            displayObject = inputTextField;
        }

        protected override string GetText()
        {
            return inputTextField.text;
        }

        protected override void SetTextToDisplay()
        {
            inputTextField.text = _text;
        }

        public bool editable
        {
            get { return inputTextField.editable; }
            set { inputTextField.editable = value; }
        }

        public bool hideInput
        {
            get { return inputTextField.hideInput; }
            set { inputTextField.hideInput = value; }
        }

        public int maxLength
        {
            get { return inputTextField.maxLength; }
            set { inputTextField.maxLength = value; }
        }

        public bool displayAsPassword
        {
            get { return inputTextField.displayAsPassword; }
            set { inputTextField.displayAsPassword = value; }
        }

        public int caretPosition
        {
            get { return inputTextField.caretPosition; }
            set { inputTextField.caretPosition = value; }
        }

        public string promptText
        {
            get { return inputTextField.promptText; }
            set { inputTextField.promptText = value; }
        }

        public bool keyboardInput
        {
            get { return inputTextField.keyboardInput; }
            set { inputTextField.keyboardInput = value; }
        }

        public int keyboardType
        {
            get { return inputTextField.keyboardType; }
            set { inputTextField.keyboardType = value; }
        }

        public bool disableIME
        {
            get { return inputTextField.disableIME; }
            set { inputTextField.disableIME = value; }
        }

        public Dictionary<uint, Emoji> emojies
        {
            get { return inputTextField.emojies; }
            set { inputTextField.emojies = value; }
        }

        public int corner
        {
            get { return inputTextField.corner; }
            set { inputTextField.corner = value; }
        }

        public UnityEngine.Color borderColor
        {
            get { return inputTextField.borderColor; }
            set { inputTextField.borderColor = value; }
        }

        public bool mouseWheelEnabled
        {
            get { return inputTextField.mouseWheelEnabled; }
            set { inputTextField.mouseWheelEnabled = value; }
        }

        public void SetSelection(int start, int length)
        {
            inputTextField.SetSelection(start, length);
        }

        public void ReplaceSelection(string value)
        {
            inputTextField.ReplaceSelection(value);
        }

    }
}
