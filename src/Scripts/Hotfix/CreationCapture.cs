using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The capture surface of the class screen ("creationCapture") that takes pictures of the
    /// student's work.
    /// </summary>
    public class CreationCapture : GComponent
    {
    }
}
