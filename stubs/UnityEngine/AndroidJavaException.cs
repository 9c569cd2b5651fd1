// Stand-in for Unity's UnityEngine.AndroidJavaException (the engine is not here): a Java-side error.
using System;

namespace UnityEngine
{
    /// <summary>An error from the Java side.</summary>
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }
}
