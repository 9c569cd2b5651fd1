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

        public static bool hideInput { get; set; }

        public string text { get; set; }
    }
}
