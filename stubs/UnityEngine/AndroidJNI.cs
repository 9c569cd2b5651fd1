// Stand-in for Unity's UnityEngine.AndroidJNI (the engine is not here): there is no Java VM, so
// attaching a thread reports failure (a negative JNI result).
namespace UnityEngine
{
    /// <summary>Raw JNI calls (no Java VM here).</summary>
    public static class AndroidJNI
    {
        /// <summary>JNI_ERR: there is no VM to attach to.</summary>
        public static int AttachCurrentThread()
        {
            return -1;
        }

        public static int DetachCurrentThread()
        {
            return -1;
        }
    }
}
