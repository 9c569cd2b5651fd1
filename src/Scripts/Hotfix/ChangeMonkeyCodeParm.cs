namespace Scripts.Hotfix
{
    /// <summary>Which ways the monkey's body moves (flags).</summary>
    [System.Flags]
    public enum CodeBodyDirect
    {
        None = 0,
        Left = 1,
        Right = 2,
        Jump = 4,
    }

    /// <summary>The monkey's gesture that the code changes.</summary>
    public class ChangeMonkeyCodeParm
    {
        public string GestureName;
        public float GestureSpeed;
        public int GestureType;
        public int GestureStyle;
        public CodeBodyDirect CodeBodyDirect;

        public void Reset()
        {
            GestureName = null;
            GestureSpeed = 0f;
            GestureType = 0;
            GestureStyle = 0;
            CodeBodyDirect = CodeBodyDirect.None;
        }
    }
}
