using System;

namespace VeryFS.Framework.App
{
    /// <summary>The answer of an upload: <see cref="Ret"/> 0 when it succeeded; <see cref="URI"/> is where the file went.</summary>
    public class WebUploadFileResponse
    {
        public int Ret;
        public Uri URI;
        public string Error;
    }
}
