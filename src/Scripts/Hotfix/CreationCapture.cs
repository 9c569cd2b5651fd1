using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The capture surface of the class screen ("creationCapture"): the last picture of the
    /// student's work that was taken, as JPEG bytes.
    /// </summary>
    public class CreationCapture : GComponent
    {
        /// <summary>The last captured picture, or null.</summary>
        public byte[] LastCapture { get; private set; }

        public void SetCapture(byte[] jpgBytes)
        {
            LastCapture = jpgBytes;
        }
    }
}
