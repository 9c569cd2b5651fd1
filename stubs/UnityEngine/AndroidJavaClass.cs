// Stand-in for Unity's UnityEngine.AndroidJavaClass (the engine is not here): a Java class; there
// is no Java VM here, so making one fails with an AndroidJavaException.
namespace UnityEngine
{
    /// <summary>A Java class (not available here).</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            throw new AndroidJavaException("AndroidJavaClass: Java is not available on this platform (" + className + ")");
        }
    }
}
