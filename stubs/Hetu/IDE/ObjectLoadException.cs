// Stand-in for the block IDE's Hetu.IDE.ObjectLoadException (the block IDE is not here): loading a
// project's scene or objects failed.
using System;

namespace Hetu.IDE
{
    /// <summary>Loading a project's scene or objects failed.</summary>
    public class ObjectLoadException : Exception
    {
        public ObjectLoadException(string message)
            : base(message)
        {
        }
    }
}
