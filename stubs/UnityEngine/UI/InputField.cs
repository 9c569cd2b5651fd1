// Stand-in for Unity's UnityEngine.UI.InputField (the engine is not here): an editable text field
// holding its text and raising its change and end-edit events when the text is set.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>An editable text field.</summary>
    public class InputField : Selectable
    {
        private string value = string.Empty;

        /// <summary>Raised with the new text when it changes.</summary>
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? string.Empty;
                if (characterLimit > 0 && v.Length > characterLimit)
                {
                    v = v.Substring(0, characterLimit);
                }
                if (v == this.value)
                {
                    return;
                }
                this.value = v;
                if (textComponent != null)
                {
                    textComponent.text = v;
                }
                onValueChanged.Invoke(v);
            }
        }

        public int characterLimit { get; set; }

        public Text textComponent { get; set; }
    }
}
