// Stand-in for Unity's UnityEngine.TouchScreenKeyboard (the engine is not here): a desktop has no
// on-screen keyboard, so it is never visible and Open gives a keyboard that is done at once.
namespace UnityEngine
{
    /// <summary>The on-screen keyboard (none on a desktop).</summary>
    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard(string text)
        {
            this.text = text ?? string.Empty;
        }

        public static bool visible
        {
            get { return false; }
        }

        public static bool isSupported
        {
            get { return false; }
        }

        public static bool hideInput { get; set; }

        public static Rect area
        {
            get { return new Rect(0f, 0f, 0f, 0f); }
        }

        public string text { get; set; }

        public bool active { get; set; }

        public Status status
        {
            get { return Status.Done; }
        }

        public static TouchScreenKeyboard Open(string text)
        {
            return new TouchScreenKeyboard(text);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            return new TouchScreenKeyboard(text);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline)
        {
            return new TouchScreenKeyboard(text);
        }

        /// <summary>States of an on-screen keyboard.</summary>
        public enum Status
        {
            Visible = 0,
            Done = 1,
            Canceled = 2,
            LostFocus = 3
        }
    }

    /// <summary>Layouts of the on-screen keyboard.</summary>
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        Social = 9,
        Search = 10,
        DecimalPad = 11
    }
}
