using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Thrown when the server says that the cached course config is of another version than its
    /// own: the caller drops the cached config and asks again.
    /// </summary>
    public class VersionMatchError : Exception
    {
        public VersionMatchError()
            : base("The course config's version does not match the server's.")
        {
        }

        public VersionMatchError(string message)
            : base(message)
        {
        }
    }
}
