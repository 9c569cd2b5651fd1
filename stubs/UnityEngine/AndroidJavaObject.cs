// Stand-in for Unity's UnityEngine.AndroidJavaObject (the engine is not here): there is no Java VM
// on a desktop player, so making one fails with an AndroidJavaException, as on other non-Android
// platforms.
using System;

namespace UnityEngine
{
    /// <summary>A Java object (not available here).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new AndroidJavaException("AndroidJavaObject: Java is not available on this platform (" + className + ")");
        }

        protected AndroidJavaObject()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            throw NotAvailable();
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            throw NotAvailable();
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            throw NotAvailable();
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            throw NotAvailable();
        }

        private static AndroidJavaException NotAvailable()
        {
            return new AndroidJavaException("Java is not available on this platform");
        }

        public void Dispose()
        {
        }
    }
}
